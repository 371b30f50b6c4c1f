/*
 * Slides a popup into place from 1500 units below and back out again with 0.7-second Go tweens,
 * easing BackOut on the way in and BackIn on the way out. Each entry point kills the transform's
 * running tweens before starting its own. The object is deactivated only when the slide-out
 * finishes. The OK button also opens a fixed external page at that moment.
 */
using UnityEngine;

public class UIopenFacebookPagePopup : MonoBehaviour 
{
    public void Open() 
    {
        Go.killAllTweensWithTarget(this.transform);
        transform.localPosition = Vector3.down * 1500f;
        gameObject.SetActive(true);

        Go.to(transform, 0.7f, new GoTweenConfig()
              .localPosition(Vector3.zero)
              .setEaseType(GoEaseType.BackOut));
    }

    public void OnCloseBtn()
    {
        Go.killAllTweensWithTarget(this.transform);
        gameObject.SetActive(true);

        Go.to(transform, 0.7f, new GoTweenConfig()
              .localPosition(Vector3.down * 1500f)
              .setEaseType(GoEaseType.BackIn)
              .onComplete((thisTween) => { 
            gameObject.SetActive(false);
        }));
    }

    public void OnOKbtn()
    {
        Go.killAllTweensWithTarget(this.transform);
        gameObject.SetActive(true);

        Go.to(transform, 0.7f, new GoTweenConfig()
              .localPosition(Vector3.down * 1500f)
              .setEaseType(GoEaseType.BackIn)
              .onComplete((thisTween) => { 
            gameObject.SetActive(false);
            OpenFacebookPage();
        }));
    }


    void OpenFacebookPage()
    {
        Application.OpenURL("https://social.example/racing-game-page");
    }
}
