/*
 * Holds inspector references for the driver options view: labels and a pip controller.
 */
using UnityEngine;

public class UIshopDriverOptions : MonoBehaviour
{
    public UILabel nationalityLabel;
    public UIpipController pips;

    public UILabel racingNumLabel;

    public void Set()
    {
    }
}
