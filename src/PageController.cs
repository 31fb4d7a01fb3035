using UnityEngine;

/// <summary>
/// Shows one page of a paged form at a time, starting from the first.
/// </summary>
public class PageController : MonoBehaviour
{
    public GameObject[] pages;

    private int currentPageIndex = 0;

    void Start()
    {
        ShowPage(currentPageIndex);
    }

    public int GetCurrentPageIndex()
    {
        return currentPageIndex;
    }

    // Stays on the last page rather than moving past it.
    public void NextPage()
    {
        if (currentPageIndex < pages.Length - 1)
        {
            currentPageIndex++;
            ShowPage(currentPageIndex);
        }
    }

    void ShowPage(int index)
    {
        for (int i = 0; i < pages.Length; i++)
        {
            pages[i].SetActive(i == index);
        }
    }
}
