/*
 * Shows a trophy-won popup and lets the player share it on Twitter or Facebook through the Prime31
 * plugins. Init resolves the trophy's display name and fills the label. The publish methods post
 * right away, or for Twitter when logged out, open the login dialog, whose success handler then
 * posts the same text. Plugin results reach private handlers subscribed in OnEnable. Most of these
 * close the popup, which asks GCMManager for the next notification and destroys this object.
 */
using UnityEngine;
using Prime31;
using System.Collections.Generic;

public class PopUpTrophy : MonoBehaviour
{
    string trophyname = string.Empty;

    public UILabel trophyLabel;

    public PopUpTrophy()
    {
    }

    public void Init(string trophyname)
    {
        // The resolved display name is kept for every later Twitter or Facebook post.
        this.trophyname = Utils.GetTrophyName(trophyname);
        trophyLabel.text = Localization.instance.Get("PopUpTrophySubtitle") + this.trophyname;
    }

        public void PublishTwitter()
        {
                if (TwitterCombo.isLoggedIn()) {

                        TwitterCombo.postStatusUpdate(Localization.instance.Get("PopUpTrophyPublishTitle") + " " + Localization.instance.Get("PopUpTrophyPublishDescription") + " " + trophyname);
                } else {

                        TwitterCombo.showLoginDialog();
                }

        }

        public void PublishFacebook()
        {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("picture", Localization.instance.Get("PopUpTrophyPublishPicture"));
                properties.Add("name", Localization.instance.Get("PopUpTrophyPublishTitle"));
                properties.Add("caption", Localization.instance.Get("PopUpTrophyPublishCaption"));
                properties.Add("description", Localization.instance.Get("PopUpTrophyPublishDescription") + " " + trophyname);

                // Opens the stream.publish dialog with the picture, name, caption and description
                // set above.
                FacebookCombo.showDialog("stream.publish", properties);
        }


    /// <summary>
    /// After a successful login, posts the same status text that PublishTwitter would have posted.
    /// </summary>
    private void TWLoginSuccess(string result)
    {
                TwitterCombo.postStatusUpdate(Localization.instance.Get("PopUpTrophyPublishTitle") + " " + Localization.instance.Get("PopUpTrophyPublishDescription") + " " + trophyname);


    }

    private void TWLoginFailed(string error)
    {

    }

    private void TWPostSuccess(object result)
    {
                Close();
    }

    private void TWPostFailed(string error)
    {
                Close();
    }



    private void FBPostSuccess(string result)
    {
                // An empty result string leaves the popup open.
                if (result != string.Empty)
                        Close();
    }

    private void FBPostFailed(P31Error error)
    {
                Close();
    }

    public void Close()
    {
                GCMManager.Instance.ShowNextNotification();
                // Destroying the object also disables it, so OnDisable removes every plugin
                // handler.
                DestroyImmediate(gameObject);
    }


    void OnEnable()
    {
        // Handlers are added here and removed in OnDisable, so a closed popup no longer reacts to
        // plugin events.
        FacebookManager.dialogCompletedWithUrlEvent += FBPostSuccess;
        FacebookManager.dialogFailedEvent += FBPostFailed;
        TwitterManager.loginSucceededEvent += TWLoginSuccess;
        TwitterManager.loginFailedEvent += TWLoginFailed;
        TwitterManager.requestDidFinishEvent += TWPostSuccess;
        TwitterManager.requestDidFailEvent += TWPostFailed;
    }

    void OnDisable()
    {
        FacebookManager.dialogCompletedWithUrlEvent -= FBPostSuccess;
        FacebookManager.dialogFailedEvent -= FBPostFailed;
        TwitterManager.loginSucceededEvent -= TWLoginSuccess;
        TwitterManager.loginFailedEvent -= TWLoginFailed;
        TwitterManager.requestDidFinishEvent -= TWPostSuccess;
        TwitterManager.requestDidFailEvent -= TWPostFailed;
    }


    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
