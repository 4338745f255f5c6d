/*
 * Fills a container with one FriendModule row per friend in SocialManager's list when this object
 * is enabled, passing each friend and its list index to Populate.
 */
using System.Collections.Generic;
using UnityEngine;

public class FriendsPopulator : MonoBehaviour
{
    public GameObject _prefab;
    public Transform _container;
    List<FriendModule> _list = new List<FriendModule>();

    private void OnEnable()
    {
        BuildAndPopulate();
    }

    public void BuildAndPopulate()
    {
        // Rows are built only once, so enabling the object again never adds or refreshes rows.
        if(_list.Count > 0)
        {
            return;
        }

        for(int i = 0; i < SocialManager.Instance._Friends.Count; i ++)
        {
            GameObject _frnd = Instantiate(_prefab, _container);
            FriendModule _module = _frnd.GetComponent<FriendModule>();
            _module.Populate(SocialManager.Instance._Friends[i], i);
            _list.Add(_module);
        }
    }
}
