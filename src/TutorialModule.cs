/*
 * Shows one page of a tutorial at a time: enabling or closing hides all pages, OnOpen shows the
 * page at _index, and GoToNext steps forward until the last page.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialModule : MonoBehaviour
{
    public GameObject[] _pages;
    public int _index;

    void OnEnable()
    {
        CloseAll();
    }

    public void CloseAll()
    {
        for (int i = 0; i < _pages.Length; i++)
        {
            _pages[i].SetActive(false);
        }
    }

    public void OnOpen()
    {
        CloseAll();
        _pages[_index].SetActive(true);
    }
    public void OnClose()
    {
        CloseAll();
        gameObject.SetActive(false);
    }

    public void GoToNext()
    {
        if (IsLast())
        {
            return;
        }

        CloseAll();
        _index++;

        _pages[_index].SetActive(true);
    }

    public bool IsLast()
    {
        // With three pages, index 2 is the last; an empty page array counts as last at once.
        if (_index >= _pages.Length - 1)
        {
            return true;
        }

        return false;
    }
}
