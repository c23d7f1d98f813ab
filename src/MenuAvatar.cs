/*
 * Lets the player pick an avatar mark and a color set, stores each choice through User, and then
 * saves the profile to the server before moving on to the scene named under the AvatarNextScene
 * key. Awake reads the saved mark and color set, replaces any negative stored value with a random
 * index, and applies both to the avatar. The button handlers changeMark and changeColor reapply a
 * choice and redraw the avatar. The page toggles slide a group of buttons between two X positions
 * while flipping the button's icon. onSubmit either loads the next scene at once or starts a
 * server save, whose result arrives through the events subscribed in OnEnable.
 */
using System;
using UnityEngine;

public class MenuAvatar : MonoBehaviour
{
    // Attributes

    public Avatar avatar;
    public Transform marksGroup;
    public Transform colorsGroup;

    public float page1X;
    public float page2X;



    // Constructors

    public MenuAvatar()
    {
    }

    // Unity events

    void Awake()
    {
        // set avatar components
        int markIndex = User.getAvatarMark();

        // A negative stored value is treated as unset and replaced with a random index.
        if (markIndex < 0)
        {
            // get random mark
            markIndex = NGUITools.RandomRange(0, 7);
        }

        int colorSetIndex = User.getAvatarColorSet();
        if (colorSetIndex < 0)
        {
            // get random color set
            colorSetIndex = NGUITools.RandomRange(0, 7);
        }


        // Both setters also write the index back to User, so a randomly picked mark or color set
        // is stored right away.
        setMark(markIndex);
        setColorSet(colorSetIndex);
        // The avatar is redrawn once, after both values are set.
        avatar.RefreshNow();

    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }


    // Methods

    private void setMark(int index)
    {
        avatar.markIndex = index;
        User.setAvatarMark(index);
    }

    private void setColorSet(int index)
    {
        // Only the set's primary color is applied to the avatar, while the index is what gets
        // stored.
        AvatarColorSet colorSet = Utils.getAvatarColorSet(index);
        avatar.primaryColor = colorSet.primaryColor;
        User.setAvatarColorSet(index);
    }

    public void changeMark(GameObject source)
    {
        // The mark index is the last character of the clicked button's icon sprite name, so a
        // sprite name ending in 3 gives mark 3. Only one digit is read, and a non-digit character
        // makes Convert.ToInt32 throw.
        UISprite bg = source.transform.Find("icon").GetComponent<UISprite>();
        string iconName = bg.spriteName;
        int lastindex = iconName.Length - 1;
        int index = Convert.ToInt32(iconName.Substring(lastindex));
        setMark(index);
        avatar.RefreshNow();

    }

    public void changeColor(GameObject source)
    {
        // The clicked object must carry a MenuAvatarColorButton, which supplies the color set
        // index.
        MenuAvatarColorButton colorbutton = source.GetComponent<MenuAvatarColorButton>();
        setColorSet(colorbutton.colorSetIndex);
        avatar.RefreshNow();
    }

    public void toggleColorPage(GameObject button)
    {
        // The toggle does nothing when its group is not assigned.
        if (colorsGroup != null)
        {
            changePage(button, colorsGroup);
        }
    }

    public void toggleMarkPage(GameObject button)
    {
        if (marksGroup != null) 
        {
            changePage(button, marksGroup);
        }
    }

    /// <summary>
    /// The group's current X sets the direction. At exactly page1X it tweens to page2X and the
    /// icons turn to 180 degrees. From any other X, including a point mid-tween, it goes back to
    /// page1X with the icons at 0.
    /// </summary>
    private void changePage(GameObject button, Transform group)
    {
        float groupEndX = page1X;
        float rotateY = 0.0f;
        if (group.localPosition.x == page1X)
        {
            groupEndX = page2X;
            rotateY = 180.0f;
        }

        // The button must have children named icon and iconBG, or the lookups below fail.
        Transform iconTransform = button.transform.FindChild("icon");
        Transform iconbgTransform = button.transform.FindChild("iconBG");
        Quaternion quat1 = iconTransform.localRotation;
        Vector3 euler = quat1.eulerAngles;
        euler.y = rotateY;
        // Only the Y Euler angle changes, and the same target is used for the icon and its
        // background so they flip together.
        quat1.eulerAngles = euler;

        

        // All three tweens last 0.5 seconds with EaseOut, so the flip and the slide finish
        // together.
        TweenRotation tr1 = TweenRotation.Begin(iconTransform.gameObject, 0.5f, quat1);
        tr1.method = UITweener.Method.EaseOut;
        TweenRotation tr2 = TweenRotation.Begin(iconbgTransform.gameObject, 0.5f, quat1);
        tr2.method = UITweener.Method.EaseOut;
        TweenPosition tpos = TweenPosition.Begin(group.gameObject, 0.5f, new Vector3(groupEndX, group.localPosition.y, group.localPosition.z));
        tpos.method = UITweener.Method.EaseOut;

    }

    /* buttons */
    public void onSubmit()
    {
        //save values to server
        if (PlayerPrefs.GetString("AvatarNextScene").Trim() == "MenuLevel")
        {
            // if is avatar change, just return
            String nextScene = PlayerPrefs.GetString("AvatarNextScene");
            PlayerPrefs.DeleteKey("AvatarNextScene");
            Application.LoadLevel(nextScene);
        }
        else
        {
            // The user's level is set to the first entry of UserData.LEVELS before the profile is
            // sent.
            User.setLevel(UserData.LEVELS[0]);
            //wait for server avatar save
            Utils.setLoading(true);
            // The loading indicator stays on until putProfileSuccessEvent or putProfileFailedEvent
            // fires.
            Server.PutProfile();
        }
    }

    void OnEnable()
    {
        // Handlers are added here and removed in OnDisable, so only an enabled menu reacts to
        // server results.
        Server.putProfileSuccessEvent += onPutSuccess;
        Server.putProfileFailedEvent += onPutFailed;
    }

    void OnDisable()
    {
        Server.putProfileSuccessEvent -= onPutSuccess;
        Server.putProfileFailedEvent -= onPutFailed;
    }

    public void onPutSuccess(string result)
    {
        // go to next scene
        String nextScene = PlayerPrefs.GetString("AvatarNextScene");
        PlayerPrefs.DeleteKey("AvatarNextScene");
        Application.LoadLevel(nextScene);
    }

    /// <summary>
    /// On failure the menu stays open with the server's error text in a warning popup, and the
    /// player can submit again.
    /// </summary>
    public void onPutFailed(string errors)
    {
        /// remove loading
        Utils.setLoading(false);
        Utils.showPopUp(gameObject, "Panel", "putFailed", "ico_warning",
                Localization.instance.Get("PopUpTitleWarning"),
                errors, false);
    }
}
