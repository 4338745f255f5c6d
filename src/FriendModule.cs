/*
 * Displays one friend's name and picture in a list row and keeps that friend, so the row's
 * send-life callback can gift Lives to that friend's id through SocialManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendModule : MonoBehaviour
{
    public Text _txtName;
    public RawImage _imgPicture;

    public int _index;

    public SocialManager.SocialUser _user = new SocialManager.SocialUser();

    public void Populate(SocialManager.SocialUser _user, int _index)
    {
        this._user = _user;
        this._index = _index;

        _txtName.text = _user.name;
        _imgPicture.texture = _user.picture;
    }

    public void OnCallback_SendLife()
    {
        SocialManager.Instance.SendGiftToFriend(_user.id, GlobalController.Consumables.Lives);
    }
}
