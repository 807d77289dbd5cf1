/*
 * xUnit tests of a networked game on a hand-made board of two categories and two rows. Start saves
 * the board and its four questions, then opens a game scene with a host and _players players.
 * Script lines start with the peer that acts, either host or a player number. Asserts choose a
 * peer by index: player n is peer n + 1, and host objects are read without an index. The tests
 * follow what the host triggers through to the clients: panels, media, sounds, scores, buzzers,
 * guesses and the timer.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameTests : SceneTest
{
    /// <summary>
    /// Expected colours for player items and buzzers: ready for a free buzzer, pressed for the one
    /// who buzzed, grey for a locked or waiting one.
    /// </summary>
    private static readonly Color ready = new Color(0.15f, 0.6f, 0.15f), pressed = new Color(0.2f, 0.4f, 0.9f), grey = new Color(0.4f, 0.4f, 0.4f);

    /// <summary>
    /// Question i goes to category i / 2 and row i % 2 with value punkte[i], so i = 3 is Sport, row
    /// 1, worth 300. _edit[i] changes question i before it is saved, and questions beyond _edit
    /// keep their defaults.
    /// </summary>
    private static Scene Start(int _players, bool _team, params Action<Question>[] _edit)
    {
        // strafeMultiplier 0.5 makes a wrong answer cost half the value, -100 on a 200 question,
        // as the buzzer and timer tests check.
        var board = new BoardData { boardName = "Quiz", categorieNames = new[] { "Kunst", "Sport" }, rows = 2, punkte = new[] { 200, 300, 200, 300 },
            strafeMultiplier = 0.5f, lastMultiplier = 2, moreForLast = 2, teamModus = _team, colorHeader = new[] { 1f, 1, 1 },
            colorQuestion = new[] { 1f, 0.45f, 0.7f }, colorAnswered = new[] { 0.4f, 0.4f, 0.4f }, colorDuelQuestion = new[] { 0.8f, 0.7f, 0.1f } };
        BoardSaver.SaveBoard(board);
        for (int i = 0; i < 4; i++)
        {
            var question = new Question { categorie = i / 2, index = i % 2, wert = board.punkte[i], question = "Frage " + i, answer = "Antwort " + i, mediaSize = new int[4] };
            if (i < _edit.Length) { _edit[i](question); }
            BoardSaver.SaveQuestion(question);
        }
        return Scene.Game("Quiz", _players);
    }

    /// <summary>
    /// mediaSize[0] holds the image's byte count; as the tests fill it, slot 1 is the audio, 2 the
    /// answer image and 3 the answer audio.
    /// </summary>
    private static Action<Question> Image(byte[] _png, QuestionType _type = QuestionType.Buzzer) => q => { q.image = _png; q.mediaSize[0] = _png.Length; q.type = _type; q.coords = new[] { 60, 30 }; };

    /// <summary>
    /// Reads the private curQuestion of one peer's QuestionHandler by reflection, to compare the
    /// media each client received.
    /// </summary>
    private static Question Current(Scene _scene, int _peer) => (Question)typeof(QuestionHandler).GetField("curQuestion", BindingFlags.Instance | BindingFlags.NonPublic)
        .GetValue(_scene.Find("QuestionHandler", _peer).GetComponent<QuestionHandler>());

    /// <summary>
    /// Opens board child 1, question 0 (Kunst, 200). Since each category's children run header, row
    /// 0, row 1, Replace("/1", "/2") opens question 1 and "/4" opens question 2 (Sport, 200).
    /// </summary>
    private const string Open = "host boardHolder/1 Click\nhost QuestionHandler ShowQuestionPanel\n";

    [Fact]
    public void HostOpensTheQuestionWithItsParts()
    {
        Scene scene = Start(2, false, q => { Image(Png(40, 20))(q); q.gold = true; q.audio = Mp3(10); q.mediaSize[1] = 1040; q.newAudio = new[] { true, false }; },
            q => { q.type = QuestionType.Lineup; q.lineup = new[] { "x", "y" }; q.answer = null; });
        // A player clicking a cell must not open it anywhere.
        Play(scene, "0 boardHolder/1 Click");
        Assert.False(Active(scene, "questionPanel", 1));
        Play(scene, Open);
        Assert.True(Active(scene, "questionPanel"));
        Assert.Equal("Kunst", Text(scene, "host_CategorieText"));
        Assert.Equal("Frage 0", Text(scene, "host_QuestionText"));
        Assert.Equal(Color.red, ColorOf(scene, "host_AnswerText"));
        // The gold question gets the duel colour's green 0.7, while the plain lineup question
        // later shows colorQuestion's 0.45.
        Assert.Equal(0.7f, ColorOf(scene, "host_QuestionBackground").g);
        // The 40 × 20 image is scaled into a 1000 × 500 container, keeping its 2 : 1 shape.
        Assert.Equal(new Vector2(1000, 500), ((RectTransform)scene.Find("host_ImageContainer").transform).sizeDelta);
        // Only the question audio is marked new, so its button shows and the answer audio's button
        // does not.
        Assert.True(Active(scene, "showQuestionImageBtn") && Active(scene, "questionAudioBtn") && !Active(scene, "answerAudioBtn") && !Active(scene, "showNextLineupBtn"));
        Play(scene, "host QuestionHandler CloseQuestion\n" + Open.Replace("/1", "/2"));
        Assert.Equal(0.45f, ColorOf(scene, "host_QuestionBackground").g);
        Assert.True(Active(scene, "showNextLineupBtn") && !Active(scene, "host_AnswerText"));
        Assert.Equal(Color.red, ColorOf(scene, "host_LineupHolder/1"));
    }

    [Fact]
    public void ShowQuestionPanelReachesEveryClient()
    {
        Scene scene = Play(Start(2, false), "host boardHolder/1 Click");
        Assert.False(Active(scene, "allShowBtns") || Active(scene, "showQuestionTextBtn") || Active(scene, "customQuestionAudioInput"));
        // Before ShowQuestionPanel players show grey; after it, each client shows the other player
        // as ready.
        Assert.Equal(grey, ColorOf(scene, "playerItemHolder/0", 1));
        Play(scene, "host QuestionHandler ShowQuestionPanel");
        for (int p = 1; p <= 2; p++)
        {
            Assert.True(Active(scene, "questionPanel", p) && Active(scene, "buzzerImg", p) && !Active(scene, "guessInput", p) && !Active(scene, "loadingScreen", p));
            Assert.Equal("200", Text(scene, "client_WertText", p));
            Assert.False(Active(scene, "client_TimerSlider", p));
            Assert.Equal(ready, ColorOf(scene, "playerItemHolder/1", p));
        }
        // The host's reveal and end buttons show, and its loading screen is gone, after the panel
        // reached both clients.
        Assert.True(Active(scene, "allShowBtns") && Active(scene, "endQuestionBtn") && !Active(scene, "hostLoadingScreen"));
    }

    [Fact]
    public void LargeMediaGoInChunks()
    {
        byte[] big = Png(400, 250), small = Png(10, 10);
        // The 400 × 250 image must arrive byte for byte on each client, along with the small
        // answer image, and the loading bar ends full and hidden.
        Scene scene = Play(Start(2, false, q => { Image(big)(q); q.answerImage = small; q.mediaSize[2] = small.Length; }), Open);
        for (int p = 1; p <= 2; p++)
        {
            Assert.Equal(big, Current(scene, p).image);
            Assert.Equal(small, Current(scene, p).answerImage);
            Assert.False(Active(scene, "loadingBar", p));
        }
        Assert.Equal(100, scene.Find("loadingBar", 1).GetComponent<Slider>().value);
        Assert.True(Active(scene, "allShowBtns"));
    }

    [Fact]
    public void RevealsReachTheClients()
    {
        byte[] answer = Png(20, 10);
        Scene scene = Play(Start(2, false, q => { Image(Png(40, 20))(q); q.answerImage = answer; q.mediaSize[2] = answer.Length; }, q => { q.type = QuestionType.Lineup; q.lineup = new[] { "x", "y" }; }),
            Open + "host QuestionHandler ShowQuestionTxt\nhost QuestionHandler ShowAnswerTxt\nhost QuestionHandler ShowQuestionImage");
        Assert.Equal("Frage 0", Text(scene, "client_QuestionTxt", 2));
        Assert.Equal("Antwort 0", Text(scene, "client_AnswerTxt", 2));
        // Once the question text is revealed, it turns black on the host.
        Assert.Equal(Color.black, ColorOf(scene, "host_QuestionText"));
        // Texture widths tell the images apart: 40 is the question image and 20 is the answer
        // image.
        Assert.Equal(40, scene.Find("client_ImageContainer", 1).GetComponent<RawImage>().texture.width);
        Play(scene, "host QuestionHandler ShowAnswerImage");
        Assert.Equal(20, scene.Find("client_ImageContainer", 2).GetComponent<RawImage>().texture.width);
        Play(scene, "host QuestionHandler HideImage");
        Assert.False(Active(scene, "client_ImageContainer", 1));
        // Question 1 is a two-item lineup: the first ShowNextLineUp keeps the button, and the
        // second reveals y and hides the button.
        Play(scene, "host QuestionHandler CloseQuestion\nhost boardHolder/2 Click\nhost QuestionHandler ShowQuestionPanel\nhost QuestionHandler ShowNextLineUp");
        Assert.True(Active(scene, "showNextLineupBtn") && !Active(scene, "client_AnswerTxt", 2));
        Play(scene, "host QuestionHandler ShowNextLineUp");
        Assert.False(Active(scene, "showNextLineupBtn"));
        Assert.Equal("y", Text(scene, "client_LineupHolder/1", 1));
    }

    [Fact]
    public void SoundsPlayAndStopOnEveryPeerAndUndecodableOnesStaySilent()
    {
        Scene scene = Play(Start(2, false, q => { q.audio = Mp3(10); q.answerAudio = Mp3(20); q.mediaSize[1] = 1040; q.mediaSize[3] = 2080; q.newAudio = new[] { true, true }; },
            q => { q.answerAudio = new byte[] { 65 }; q.mediaSize[3] = 1; q.newAudio = new[] { false, true }; }),
            Open + "wait 0,1\nhost QuestionHandler PlayQuestionSound 1");
        // Each sound plays on all three peers; Mp3(10) logs 0,26 s and Mp3(20) logs 0,52 s,
        // written with the test culture's comma.
        Assert.Equal(3, Regex.Matches(output.ToString(), @"playing temp \(0,26 s\)").Count);
        Play(scene, "wait 1,2\ncustomAnswerAudioInput text 5\nhost QuestionHandler PlayAnswerSound -1\nwait 1,2");
        Assert.Equal(3, Regex.Matches(output.ToString(), @"playing temp \(0,52 s\)").Count);
        Assert.Equal(3, Regex.Matches(output.ToString(), "stopped temp").Count);
        // StopAudio must log one stop on each of the three peers, raising the count from three to
        // six.
        Play(scene, "host QuestionHandler StopAudio");
        Assert.Equal(6, Regex.Matches(output.ToString(), "stopped temp").Count);
        // Question 1's answer audio is a single byte that cannot be decoded, so no peer plays it
        // and the count stays at six.
        Play(scene, "host QuestionHandler CloseQuestion\n" + Open.Replace("/1", "/2") + "wait 0,1\nhost QuestionHandler PlayAnswerSound 1");
        Assert.Equal(6, Regex.Matches(output.ToString(), "playing").Count);
    }

    [Fact]
    public void EndAndCloseGreyTheQuestionAndLaterQuestionsCountDouble()
    {
        // Player 0 answers question 0 correctly for 200, and EndQuestion swaps the end button for
        // the close button.
        Scene scene = Play(Start(2, false), Open + "0 QuestionHandler Buzzer\nhost QuestionHandler Correct\nhost QuestionHandler EndQuestion");
        Assert.True(Active(scene, "closeQuestionBtn") && !Active(scene, "endQuestionBtn"));
        Play(scene, "host QuestionHandler CloseQuestion");
        for (int p = 0; p <= 2; p++)
        {
            Assert.True(Active(scene, "boardPanel", p) && !Active(scene, "questionPanel", p));
            // Closed cells take colorAnswered's red 0.4 on every peer, while open cells keep
            // colorQuestion's 1.
            Assert.Equal(0.4f, ColorOf(scene, "boardHolder/1/1", p).r);
            Assert.Equal(1f, ColorOf(scene, "boardHolder/2/1", p).r);
        }
        // With moreForLast 2 and lastMultiplier 2, question 2, opened after two of the four are
        // closed, counts double: player 1 gets 300 plus 2 × 200, which is 700.
        Play(scene, Open.Replace("/1", "/2") + "1 QuestionHandler Buzzer\nhost QuestionHandler Correct\nhost QuestionHandler EndQuestion\nhost QuestionHandler CloseQuestion");
        Play(scene, Open.Replace("/1", "/4") + "1 QuestionHandler Buzzer\nhost QuestionHandler Correct");
        Assert.Equal("200", Text(scene, "playerItemHolder/0/1", 2));
        Assert.Equal("700", Text(scene, "playerItemHolder/1/1", 2));
    }

    [Fact]
    public void BuzzerJudgingLocksAndReopens()
    {
        Scene scene = Play(Start(2, false), Open + "0 QuestionHandler Buzzer\n1 QuestionHandler Buzzer");
        // The first buzz opens the decider, and the second player's buzzer turns grey on that
        // client.
        Assert.True(Active(scene, "correctnessDeciderPanel"));
        Assert.Equal(pressed, ColorOf(scene, "playerItemHolder/0", 2));
        Assert.Equal(pressed, ColorOf(scene, "buzzerImg", 1));
        Assert.Equal(grey, ColorOf(scene, "buzzerImg", 2));
        // Incorrect takes 200 × 0.5 = 100 from player 0 on every peer and locks player 0 out, so
        // their next buzz opens nothing while player 1's buzzer is free again.
        Play(scene, "host QuestionHandler Incorrect\n0 QuestionHandler Buzzer");
        Assert.False(Active(scene, "correctnessDeciderPanel"));
        for (int p = 0; p <= 2; p++) Assert.Equal("-100", Text(scene, "playerItemHolder/0/1", p));
        Assert.Equal(grey, ColorOf(scene, "buzzerImg", 1));
        Assert.Equal(ready, ColorOf(scene, "buzzerImg", 2));
        // KeinAbzug rejects without taking points, so player 1 can buzz again and score the full
        // 200; Correct then shows the answer and greys the other buzzer.
        Play(scene, "1 QuestionHandler Buzzer\nhost QuestionHandler KeinAbzug\n1 QuestionHandler Buzzer\nhost QuestionHandler Correct");
        Assert.Equal("200", Text(scene, "playerItemHolder/1/1", 1));
        Assert.True(Active(scene, "client_AnswerObj", 1));
        Assert.Equal(grey, ColorOf(scene, "buzzerImg", 2));
    }

    [Fact]
    public void HostGivesPointsAndLocksBuzzers()
    {
        // GivePoints 1 gives player 1 the question's value. LockBuzzer 0 locks player 0, and a
        // second LockBuzzer 0 unlocks them.
        Scene scene = Play(Start(2, false), Open + "host QuestionHandler GivePoints 1\nhost QuestionHandler LockBuzzer 0\n0 QuestionHandler Buzzer");
        Assert.Equal("200", Text(scene, "playerItemHolder/1/1", 1));
        Assert.False(Active(scene, "correctnessDeciderPanel"));
        Assert.Equal(grey, ColorOf(scene, "buzzerImg", 1));
        Play(scene, "host QuestionHandler LockBuzzer 0\n0 QuestionHandler Buzzer");
        Assert.True(Active(scene, "correctnessDeciderPanel"));
        // These host calls are made by player 0 and are expected to log; they must leave the
        // scores and the open panel as they were.
        expectLogged = true;
        Play(scene, "0 QuestionHandler GivePoints 0\n0 QuestionHandler CloseQuestion\n0 GameHandler PunkteChangedRPC 1 999 1");
        Assert.Equal("0", Text(scene, "playerItemHolder/0/1"));
        Assert.Equal("200", Text(scene, "playerItemHolder/1/1"));
        Assert.True(Active(scene, "questionPanel"));
    }

    [Fact]
    public void TeamGuessesFollowThePartnerAndAreRevealed()
    {
        // Four players in team mode give two team items, with players 0 and 1 paired. While player
        // 0 has the input selected, their 8500 replaces the partner's 1 on the partner's screen.
        Scene scene = Play(Start(4, true, q => q.type = QuestionType.Guess), Open + "0 guessInput OnSelect\n1 guessInput text 1\n0 guessInput text 8500");
        Assert.Equal(2, scene.Find("playerItemHolder").transform.childCount);
        Assert.True(Active(scene, "guessInput", 1) && !Active(scene, "buzzerImg", 1));
        Assert.Equal("8500", Text(scene, "playerItemHolder/0/2"));
        Assert.Equal("8500", Text(scene, "guessInput", 2));
        // Player 3's guess reaches its partner on peer 3, but team 0's guess stays hidden from the
        // other team until it is revealed.
        Play(scene, "0 guessInput OnDeselect\n3 guessInput text 12");
        Assert.Equal("12", Text(scene, "guessInput", 3));
        Assert.Equal("", Text(scene, "playerItemHolder/0/2", 3));
        // Revealing team 0 shows 8500 to the other team, and the host already sees team 1's 12.
        Play(scene, "host QuestionHandler EndQuestion\nhost QuestionHandler RevealPlayerAnswer 0");
        Assert.False(Active(scene, "guessInput", 1));
        Assert.Equal("8500", Text(scene, "playerItemHolder/0/2", 3));
        Assert.Equal("12", Text(scene, "playerItemHolder/1/2"));
    }

    [Fact]
    public void MapClicksShowTheDistanceAndMarkers()
    {
        // A map question on a 100 × 50 image with answer coords 60, 30, where player 0 clicks at
        // 400, 50 on screen.
        Scene scene = Play(Start(2, false, Image(Png(100, 50), QuestionType.Map)), Open + "host QuestionHandler ShowQuestionImage\n0 mouse 400 50\n0 QuestionHandler PressImage");
        // The host sees the click's marker and a distance of 30, while the other client sees no
        // marker until the reveal.
        Assert.Equal(100, scene.Find("host_Marker").transform.localPosition.x);
        Assert.Equal("30", Text(scene, "playerItemHolder/0/2"));
        Assert.False(Active(scene, "client_MarkerHolder/0", 2));
        // RevealPlayerAnswer shows player 0's marker to the others at the clicked 400, and
        // ShowAnswerMarker places the answer marker.
        Play(scene, "host QuestionHandler RevealPlayerAnswer 0\nhost QuestionHandler ShowAnswerMarker");
        Assert.True(Active(scene, "client_MarkerHolder/0", 2));
        Assert.Equal(400, scene.Find("client_MarkerHolder/0", 2).transform.localPosition.x);
        Assert.Equal(50, scene.Find("client_Marker", 2).transform.localPosition.y);
    }

    [Fact]
    public void TimerCountsDownAndItsEndJudgesOrEndsWhenForced()
    {
        // A two-second timer shows 1 on the client after one second.
        Scene scene = Play(Start(2, false), Open + "host QuestionHandler StartTimer 2\nwait 1");
        Assert.Equal("1", Text(scene, "client_TimerText", 1));
        Play(scene, "host QuestionHandler StopTimer\nwait 2");
        Assert.False(Active(scene, "client_TimerSlider", 1) || Active(scene, "host_TimerSlider"));
        // With ForceTimerToggle on, a timer that runs out on a pending buzz judges it wrong: -100,
        // and the decider closes.
        Play(scene, "host QuestionHandler ForceTimerToggle True\n0 QuestionHandler Buzzer\nhost QuestionHandler StartTimer 2\nwait 3");
        Assert.Equal("-100", Text(scene, "playerItemHolder/0/1", 2));
        Assert.False(Active(scene, "correctnessDeciderPanel"));
        // StartTimer -1 takes its seconds from customTimerInput; with nobody buzzing, the forced
        // end closes the question after 1 s and swaps the end button for the close button.
        Play(scene, "customTimerInput text 1\nhost QuestionHandler StartTimer -1\nwait 0,5");
        Assert.True(Active(scene, "endQuestionBtn"));
        Play(scene, "wait 1");
        Assert.True(Active(scene, "closeQuestionBtn"));
    }
}
