/*
 * Lists the posses found by a search, one prefab line each, stacked from a start position. Start
 * restores the last keyword and the cached results from GameManager, or shows a search load screen
 * when nothing is cached. The search button starts a new search through GameManager. Clicking a
 * line asks GameManager for that posse's details and shows an info load screen.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using WestModel;

public class PosseSearch : PosseWindow
{

    public UIInput SearchText;
    public GUIEventTarget ClickableSearch;

    public GameObject SearchLinePrefab;
    public Vector3 SearchStartPosition;
    public float SearchYOffSet;

    List<PosseSearchLine> searchLines;

    public override void Refresh()
    {

    }

    // Use this for initialization
    public void Start()
    {
        // While groups are loading, only the load screen is shown and the search button is left
        // unwired.
        if (GameManager.instance.GroupManager.Loading)
        {
            PosseManagement.ShowLoadScreen(LoadScreenType.Loading);
            return;
        }
        
        GameManager game = GameManager.instance;

        ClickableSearch.SetEventHandler(OnClickSearch, null);

        SearchText.value = game.PosseSearchKeyword;

        if (game.PosseSearchResult != null)
        {
            SetResults(game.PosseSearchResult);
        }
        else
        {
            PosseManagement.ShowLoadScreen(LoadScreenType.Search);
        }
    }

    protected void OnClickSearch(GUIEventTarget target, string eventType)
    {
        Debug.Log("OnClickSearch");

        PosseManagement.ShowLoadScreen(LoadScreenType.Search);

        GameManager.instance.SearchPosses(SearchText.value.Trim());

    }

    public void SetResults(List<PosseModel> results)
    {
        // Null results leave the window as it is.
        if (results == null) return;

        // Sorts the given list in place, first by JoinType and then by posse name, so the caller's
        // list is reordered too.
        results.Sort((PosseModel a, PosseModel b) =>
                         {
                             if (a.JoinType == b.JoinType)
                             {
                                 return a.PosseName.CompareTo(b.PosseName);
                             }
                             return a.JoinType.CompareTo(b.JoinType);
                         });

        // A fresh list makes the line positions start again at SearchStartPosition.
        searchLines = new List<PosseSearchLine>();

        for (int i = 0; i < results.Count; i++)
        {
            CreateResultLine(results[i]);
        }



    }

    void CreateResultLine(WestModel.PosseModel posseInfo)
    {
        GameObject current = Helpers.InstantiateToParent(SearchLinePrefab, gameObject);
        // Each line is placed SearchYOffSet from the one before it in y. Example: with an offset
        // of -40, the third line (two already added) lands at the start y minus 80.
        current.transform.localPosition = new Vector3(SearchStartPosition.x, SearchStartPosition.y + (searchLines.Count * SearchYOffSet), SearchStartPosition.z);

        PosseSearchLine psc = current.GetComponent<PosseSearchLine>();
        psc.SetContent(posseInfo, posseInfo.Id, posseInfo.PosseName, posseInfo.GetMemberAmount(false), posseInfo.MaxMembers, posseInfo.JoinType);

        psc.ClickablePosseInfo.SetEventHandler(OnClickPosseInfo, null);

        searchLines.Add(psc);
    }

    protected void OnClickPosseInfo(GUIEventTarget target, string eventType)
    {
        // Expects a PosseSearchLine on the same GameObject as the clicked target.
        WestModel.PosseModel posse = target.gameObject.GetComponent<PosseSearchLine>().Posse;
        Debug.Log("OnClickPosseInfo " + posse.Id);

        GameManager.instance.GetPosseInfo(posse.Id);

        PosseManagement.ShowLoadScreen(LoadScreenType.Info);

    }

}
