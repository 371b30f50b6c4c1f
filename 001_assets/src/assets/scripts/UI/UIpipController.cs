/*
 * Shows a count-out-of-total rating on a fixed array of pips. The first activeCount pips are
 * active, the rest up to totalCount are inactive, and any beyond that are hidden. It can also make
 * a single pip glow while the others stop.
 */
using UnityEngine;

public class UIpipController : MonoBehaviour 
{
    public UIpip[] pips;

    public void Set(int totalCount, int activeCount) 
    {
        // Out-of-range counts are clamped with a warning instead of being rejected. With 5 pips,
        // Set(7, 3) uses a total of 5. Set(3, 1) shows one active, two inactive and two hidden
        // pips.
        if(totalCount  > pips.Length) 
        {
            Debug.LogWarning(this.gameObject.name+"pips limited to "+ pips.Length);
            totalCount = pips.Length;
        }

        if(activeCount > totalCount) 
        {
            Debug.LogWarning(this.gameObject.name+"Cannot have more active-pips than total! limiting to total-count...");
            activeCount = totalCount;
        }

        for(int i = 0; i<activeCount; i++) 
        {
            pips[i].Activate();
        }

        for(int i = activeCount; i<totalCount; i++) 
        {
            pips[i].Deactivate();
        }

        for(int i = totalCount; i < pips.Length; i++ ) 
        {
            pips[i].Hide();
        }
    }

    public void Glow(int Id){

        // An Id outside the array matches no pip, so every pip stops glowing.
        for(int i = 0; i<pips.Length; i++)
        {
            if(i == Id)
            {


                pips[Id].Glow();
            }
            else
            {
                pips[i].stopGlowing();
            }
        }
    }

    public void stopGlowing(){
        for(int i = 0; i<pips.Length; i++)
        {
            pips[i].stopGlowing();
        }
    }
}
