/*
 * Runs a powerup's effect hooks on a child object of a vehicle. Start calls OnEffectBegin, each
 * Update calls OnEffectUpdate and adds race time, and once effectTime has passed it calls
 * OnEffectEnd and destroys itself. CreateAttachedEffect builds the object and fills in its fields.
 */
using UnityEngine;

public class PowerupEffect : MonoBehaviour 
{
	//Public Variables
    public PowerupBase powerup;	
    public VehicleBase attachedVehicle;
	public float effectTime;
	public float currentTime;
	
	//MonoBehaviour Functions
    private void Start()
    {
        // Start runs after CreateAttachedEffect has returned and set powerup, so the begin hook
        // has a powerup to call.
        this.currentTime = 0;
        this.powerup.OnEffectBegin(this);
    }
	
   private void Update()
    {
        this.powerup.OnEffectUpdate(this);
		
        this.currentTime += RaceManager.DeltaTime;
        // The update hook also runs on the last frame. With effectTime 3, the frame that pushes
        // currentTime past 3 calls update, then end, then the destroy.
        if (this.currentTime > effectTime)
        {
            this.powerup.OnEffectEnd(this);
            Destroy(gameObject);
        }
    }
	
	//Public Functions
	public static PowerupEffect CreateAttachedEffect(VehicleBase vehicle, PowerupBase powerup, float effectTime)
	{
		// Named after the powerup type and parented to the vehicle, so the effect moves with the
		// vehicle.
		GameObject effectGameObject = new GameObject("Effect_" + powerup.PowerupType, typeof(PowerupEffect));
		effectGameObject.transform.parent = vehicle.transform;
		
		PowerupEffect powerupEffect = effectGameObject.GetComponent<PowerupEffect>();
		powerupEffect.attachedVehicle = vehicle;
		powerupEffect.powerup = powerup;
		powerupEffect.effectTime = effectTime;
		
		return (powerupEffect);
	}
}
