/*
 * Runs the pre-test and post-test survey flows end to end against a RedcapServer on a free
 * loopback port. Each test checks which records reach the server, which record ID lands in
 * PlayerPrefs and RecordID.GLOBAL_RECORD_ID, and which scene ends up active. xUnit builds a new
 * instance for every test, so the constructor wipes the static engine state and starts a fresh
 * server, and Dispose stops that server. Helpers seed server projects with record IDs, build
 * answered surveys, and read back the ID a post-test Start settles on.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Each job run as the example runs it, against the REDCap replacement on a free local port.
/// </summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// These strings key server.projects, and the assertions read uploaded records back under them,
    /// so they must match the tokens the survey scenes send.
    /// </summary>
    private const string PreTestToken = "YOUR_PRETEST_API_TOKEN";
    private const string PostTestToken = "YOUR_SURVEY_API_TOKEN";
    /// <summary>
    /// Expected popup text when a Continue or button press finds an unanswered question.
    /// </summary>
    private const string Popup = "Please answer all questions before continuing. One or more questions are unanswered.";

    private readonly RedcapServer server;
    private readonly string apiPath;
    /// <summary>
    /// FreePort reserves and then releases a port, and nothing is started on it, so requests to
    /// this URL find no server; this initializer runs before the constructor body.
    /// </summary>
    private readonly string unreachable = "http://localhost:" + FreePort() + "/api/?";

    public JobTests()
    {
        // PlayerPrefs and the global record ID are static and outlive each test, so both are
        // cleared before the server starts.
        PlayerPrefs.DeleteAll();
        RecordID.ResetGlobalRecordID();
        string prefix = "http://localhost:" + FreePort() + "/";
        server = new RedcapServer(prefix);
        server.Start();
        apiPath = prefix + "api/?";
    }

    public void Dispose()
    {
        server.Stop();
    }

    [Fact]
    public void PreTestUploadSavesTheNewRecordIDAndLoadsHouseScene()
    {
        // Record 5 is seeded, so the upload is expected to take the next ID, 6.
        Holding(PreTestToken, "5");
        SurveyScene scene = AnsweredPreTest(apiPath);
        scene.Continue();
        // Pressing Continue again once the upload has started sends no second record.
        SurveyScene.Press(scene.button);

        Assert.Equal(new[] { "5", "6" }, server.projects[PreTestToken].Keys);
        Dictionary<string, string> record = server.projects[PreTestToken]["6"];
        // The answer "2" on the yes/no question is stored as "0", since the second yes/no toggle
        // codes as "0".
        Assert.Equal("0", record["pretestyesno"]);
        Assert.Equal("second", record["pretestopenended_2"]);
        Assert.Equal("6", PlayerPrefs.GetString("GLOBAL_RECORD_ID", ""));
        Assert.Equal("HouseScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void PreTestWithABlankAnswerShowsThePopupAndSendsNothing()
    {
        SurveyScene scene = AnsweredPreTest(apiPath);
        // Blanking one open-ended field makes validation fail before any request is sent.
        scene.questions[2].GetComponentInChildren<TMPro.TMP_InputField>().text = "";
        scene.Continue();

        Assert.True(scene.popupPanel.activeSelf);
        Assert.Equal(Popup, scene.popupText.text);
        Assert.Equal(Color.gray, scene.button.image.color);
        Assert.False(server.projects.ContainsKey(PreTestToken));
        Assert.Equal("PreTest", SceneManager.GetActiveScene().name);
        SurveyScene.Press(scene.popupCloseButton);
        Assert.False(scene.popupPanel.activeSelf);
    }

    [Fact]
    public void PreTestWithTheServerUnreachableSavesNoIDAndStillLoadsHouseScene()
    {
        // With no server behind the URL the upload fails, yet the scene still moves on without
        // saving an ID.
        AnsweredPreTest(unreachable).Continue();

        Assert.Equal("", PlayerPrefs.GetString("GLOBAL_RECORD_ID", ""));
        Assert.Equal("HouseScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void PostTestChecksEachPageThenSendsTheAnswersUnderTheSavedID()
    {
        // A saved ID of 7 is used as it stands, so the answers go under 7 with no lookup.
        PlayerPrefs.SetString("GLOBAL_RECORD_ID", "7");
        SurveyScene scene = SurveyScene.PostTest(apiPath, "PostTest");
        scene.Start();
        scene.Answer("likert1", "1");
        scene.Answer("likert3", "5");
        scene.Answer("posttestdemographic1", "34");
        scene.Answer("posttestdemographic2", "2");

        // likert2 is still blank, so this Continue stops on page 0 and shows the popup.
        scene.Continue();
        Assert.Equal(Popup, scene.popupText.text);
        Assert.Equal(new[] { "likert2" }, scene.Unanswered());
        Assert.Equal(0, scene.pageController.GetCurrentPageIndex());
        Assert.Equal(new[] { true, false }, Array.ConvertAll(scene.pageController.pages, page => page.activeSelf));

        scene.Answer("likert2", "2");
        Assert.Empty(scene.Unanswered());
        SurveyScene.Press(scene.button);
        Assert.Equal(1, scene.pageController.GetCurrentPageIndex());
        Assert.Equal(new[] { false, true }, Array.ConvertAll(scene.pageController.pages, page => page.activeSelf));
        Assert.Equal("Submit", scene.button.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);

        SurveyScene.Press(scene.button);
        // Likert answers are reversed in REDCap coding: with five toggles, answer 1 is stored as
        // 5, 2 as 4 and 5 as 1.
        Assert.Equal(new Dictionary<string, string>
        {
            ["record_id"] = "7",
            ["likert1"] = "5",
            ["likert2"] = "4",
            ["likert3"] = "1",
            ["posttestdemographic1"] = "34",
            ["posttestdemographic2"] = "2"
        }, server.projects[PostTestToken]["7"]);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void PostTestStartLooksUpTheSmallestUnusedRecordIDOnlyWhenNoneIsSaved()
    {
        // IDs 1, 2 and 4 are taken, so the lookup fills the gap with 3 rather than using 5, and
        // saves it.
        Holding(PostTestToken, "1", "2", "4");
        Assert.Equal("3", StartedPostTestID(apiPath, "PostTest"));
        Assert.Equal("3", PlayerPrefs.GetString("GLOBAL_RECORD_ID", ""));

        PlayerPrefs.DeleteAll();
        // With the scene name IntroCutscene, Start leaves the ID empty and saves nothing.
        Assert.Equal("", StartedPostTestID(apiPath, "IntroCutscene"));
        Assert.Equal("", PlayerPrefs.GetString("GLOBAL_RECORD_ID", ""));

        // PlayerPrefs is still empty here, so a lookup runs, and with no server reachable the ID
        // falls back to 1.
        Assert.Equal("1", StartedPostTestID(unreachable, "PostTest"));
    }

    [Fact]
    public void ResetClearsTheSavedIDSoTheNextPostTestLooksUpANewOne()
    {
        Holding(PostTestToken, "1");
        PlayerPrefs.SetString("GLOBAL_RECORD_ID", "1");
        // Both the saved copy and the in-memory static are set, so the reset has to clear each of
        // them.
        RecordID.GLOBAL_RECORD_ID = "1";

        Assert.Equal(0, SurveyScene.Main(new[] { "reset" }));
        Assert.Equal("", PlayerPrefs.GetString("GLOBAL_RECORD_ID", ""));
        Assert.Equal("", RecordID.GLOBAL_RECORD_ID);
        Assert.Equal("2", StartedPostTestID(apiPath, "PostTest"));
    }

    [Fact]
    public void ASecondRecordIDManagerDestroysItself()
    {
        // The first scene builds the RecordIDManager that becomes Instance; the second scene's
        // manager is left inactive and Instance still points at the first.
        SurveyScene.PreTest(apiPath);
        RecordIDManager first = RecordIDManager.Instance;
        Assert.True(first.gameObject.activeSelf);

        SurveyScene second = SurveyScene.PostTest(apiPath, "PostTest");
        Assert.False(second.recordIDManager.gameObject.activeSelf);
        Assert.Same(first, RecordIDManager.Instance);
    }

    private static SurveyScene AnsweredPreTest(string api)
    {
        // All four pre-test questions are answered so that Continue passes validation; callers
        // blank one of them to test the popup.
        SurveyScene scene = SurveyScene.PreTest(api);
        scene.Start();
        scene.Answer("pretestyesno", "2");
        scene.Answer("pretestopenended_1", "first");
        scene.Answer("pretestopenended_2", "second");
        scene.Answer("pretestopenended_3", "third");
        return scene;
    }

    private static string StartedPostTestID(string api, string sceneName)
    {
        // The static ID is reset first so the returned value comes only from this Start;
        // PlayerPrefs is left as the caller set it.
        RecordID.ResetGlobalRecordID();
        SurveyScene.PostTest(api, sceneName).Start();
        return RecordID.GLOBAL_RECORD_ID;
    }

    private void Holding(string token, params string[] ids)
    {
        // Replaces any project already held under the token, and each seeded record holds only its
        // record_id.
        server.projects[token] = new Dictionary<string, Dictionary<string, string>>();
        foreach (string id in ids)
        {
            server.projects[token][id] = new Dictionary<string, string> { ["record_id"] = id };
        }
    }

    private static int FreePort()
    {
        // Port 0 lets the OS choose a free port, and the listener is stopped at once so the caller
        // can bind that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
