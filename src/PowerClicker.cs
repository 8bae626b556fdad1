/*
 * Each frame the aim is past MinPower, turns the aim strength into a step number counted in 5%
 * units of MaxPower.
 */
using UnityEngine;

public class PowerClicker : MonoBehaviour
{
	void Start()
	{
		_aimController = GetComponent<AimController>();
	}

	AimController _aimController;
	int lastValue = -1;
	void Update()
	{
		if (_aimController.AimPosition.magnitude > _aimController.MinPower)
		{
			// At half power this gives 100 × 0.5 / 5 = 10, and at 43% it gives 8.6, rounded up to
			// 9.
			int step = Mathf.CeilToInt(100 * Mathf.Clamp01(_aimController.AimPosition.magnitude / _aimController.MaxPower) / 5);

			if (lastValue != step)
			{
				lastValue = step;
			}
		}
	}
}
