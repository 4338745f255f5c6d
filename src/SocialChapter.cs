/*
 * Marks which levels of one chapter the player's friends have reached. On the first enable, the
 * chapter number comes from this object's sibling index. GetIndicators builds one Indicator per
 * level and files each friend under its current level, and ShowIndicators places an avatar on each
 * occupied level's pedestal. loadedFriends stops later enables from doing this again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SocialChapter : MonoBehaviour
{
    [System.Serializable]
    public class Indicator
    {
        public bool occupied;
        public Texture2D image;
        public bool multiple;

        public List<SocialManager.SocialUser> friendsOnLevel = new List<SocialManager.SocialUser>();
        public GameObject obj;

        public void AddFriend(SocialManager.SocialUser _friend)
        {
            // Every friend marks the level occupied, but the picture shown is the last friend's,
            // and a second friend sets multiple.
            occupied = true;
            friendsOnLevel.Add(_friend);
            image = _friend.picture;
            if(friendsOnLevel.Count > 1)
            {
                multiple = true;
            }
        }
        
        public void SetObj(GameObject _obj)
        {
            obj = _obj;
        }
    }

    public int chapter;
    public List<Indicator> indicators = new List<Indicator>();

    public GameObject FriendAvatarPrefab;

    bool loadedFriends = false;

    public void GetIndicators()
    {
        // Indicators are appended rather than cleared, so they line up with level indices only on
        // the first call; the loadedFriends check in OnEnable keeps it to one.
        int count = LevelManager.Instance._OverviewChapter[chapter]._level.Count;

        for (int i = 0; i < count; i++)
        {
            indicators.Add(new Indicator());
        }

        List<SocialManager.SocialUser> _friends = SocialManager.Instance.GetFriendsOnChapter(chapter);

        foreach (SocialManager.SocialUser _friend in _friends)
        {
            indicators[_friend.current.level].AddFriend(_friend);
        }

        ShowIndicators();
    }

    void ShowIndicators()
    {
        LevelMap _levelMap = BedroomUI.Instance.chapters[chapter].gameObject.GetComponent<LevelMap>();

        for (int i = 0; i < indicators.Count; i++)
        {
            if (indicators[i].occupied)
            {
                GameObject _obj = Instantiate(FriendAvatarPrefab);
                _obj.SetActive(true);
                _obj.transform.SetParent(_levelMap._pedestals[i].transform);
                // The avatar starts mirrored. If its graphic is not fully inside IsVisible's zone
                // it is flipped back, and if that level is also the player's current one it is
                // hidden.
                _obj.GetComponent<RectTransform>().localScale = new Vector3(-1, 1, 1);
                _obj.transform.localPosition = Vector3.zero;
                if (!IsVisible(_obj.transform.Find("_graphic").GetComponent<RectTransform>(), Camera.main)) {
                    _obj.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                    if (PlayerManager.Instance.GetCurrentPlayerChapterLevel().chapter == chapter && PlayerManager.Instance.GetCurrentPlayerChapterLevel().level == i)
                    {
                        _obj.SetActive(false);
                    }
                }

                if (indicators[i].multiple)
                {
                    _obj.transform.Find("_multipleIndicator").gameObject.SetActive(true);
                }

                _obj.transform.Find("_image").GetComponent<Image>().sprite = Sprite.Create(indicators[i].image, new Rect(0, 0, indicators[i].image.width, indicators[i].image.height), new Vector2(0.5f, 0.5f));
                indicators[i].SetObj(_obj);
            }
        }

        loadedFriends = true;
    }

    bool IsVisible(RectTransform rectTransform, Camera camera)
    {
        // The zone is screen-wide but ten screen heights tall, so a corner counts as outside only
        // when it lies off the left or right edge, below the bottom, or more than ten heights up.
        Rect screenZone = new Rect(0, 0, Screen.width, Screen.height*10);

        Vector3[] v = new Vector3[4];
        rectTransform.GetWorldCorners(v);

        foreach (Vector3 cornerPos in v)
        {
            var screenPos = camera.WorldToScreenPoint(cornerPos);
            if (!screenZone.Contains(screenPos))
            {
                return false;
            }
        }

        return true;
    }

    private void OnEnable()
    {
        if (!enabled)
        {
            return;
        }

        if (loadedFriends)
        {
            return;
        }
        
        GetChapter();
        GetIndicators();
    }

     void GetChapter()
    {
        // The chapter number is this object's position among its siblings, so the hierarchy order
        // must match the chapter order used by LevelManager and BedroomUI.
        chapter = transform.GetSiblingIndex();
    }
}
