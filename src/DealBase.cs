/*
 * Base deal asset: Init does nothing, and IsCurrentlyActive returns false unless a subclass
 * overrides it.
 */
using UnityEngine;

public class DealBase : ScriptableObject {

	public DealBase()
	{

	}

	public virtual void Init()
	{

	}

	public virtual bool IsCurrentlyActive()
	{
		return false;
	}
}
