/*
 * Handles turns round-robin. MoveEnded takes control from every character. UpdateMove advances
 * CurrentCharacterIndex, wrapping to 0 (e.g. index 1 of 2 becomes 0), then points the aim and
 * camera at the new character and gives it control. Start caps the frame rate at 60.
 */
using UnityEngine;

public class MoveController : MonoBehaviour {
	public CameraController CameraController;
	public AimController AimController;
	
	public Character[] Characters;
	public int CurrentCharacterIndex;
	// Use this for initialization
	void Start () {
		Application.targetFrameRate = 60;
	}
	public void MoveEnded() {
		foreach(Character ch in Characters) {
			ch.PlayerControlled = false;
		}
	}
	public void UpdateMove() {
		CurrentCharacterIndex += 1;
		if(CurrentCharacterIndex>=Characters.Length) {
			CurrentCharacterIndex = 0;
		}
		AimController.SetAttacker(Characters[CurrentCharacterIndex]);
		CameraController.TargetCharacter = Characters[CurrentCharacterIndex];
		CameraController.State = CameraController.CameraState.TargetCharacter;
		Characters[CurrentCharacterIndex].PlayerControlled = true;
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
