/*
 * Base for every powerup. PowerupType is the string name that identifies it, UseItem plays the use
 * sound at the launching vehicle, and the three effect hooks do nothing until a subclass overrides
 * them for PowerupEffect to call.
 */
using UnityEngine;

using BrameRel.RaceTrack;

public class PowerupBase : MonoBehaviour 
{
	//Public Variables
    public string displayName = "Default Powerup";
	public Sprite icon;
	
	public AudioClip usePowerupSound;
	
	//virtual Interface
	
    //This returns the System name of the powerup
    public virtual string PowerupType { get { return "Default"; } }

    /// <summary>
    /// Subclasses spawn their effect or projectile first and then call this, so the sound plays at
    /// the vehicle's position at that moment.
    /// </summary>
    public virtual void UseItem(VehicleBase launchingVehicle, PowerupManager powerupManager)
	{
		if (usePowerupSound != null)
		{
			AudioSource.PlayClipAtPoint(usePowerupSound, launchingVehicle.transform.position, 1.0f);	
		}
	}
	
	public virtual void OnEffectBegin(PowerupEffect effect)
    {

    }
	public virtual void OnEffectUpdate(PowerupEffect effect) 
    { 

    }
    public virtual void OnEffectEnd(PowerupEffect effect)
    {

    }
}
