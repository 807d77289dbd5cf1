/*
 * xUnit tests that drive the board editor scene through text scripts and check both the panels it
 * shows and the files it writes under data + "/Boards". Each board has its own folder with
 * Board.BLB, a Questions folder holding one file per cell and a Duels folder. Tests create boards
 * with NewBoard and reopen the editor with Scene.Editor to see what was actually saved.
 */
using System.Globalization;
using System.IO;
using Xunit;

public class BoardTests : SceneTest
{
    [Fact]
    public void StartListsSavedBoardsAndSkipsFoldersWithoutBoard()
    {
        // On a data folder without boards, the first editor run creates the Boards folder and
        // lists nothing.
        Scene first = Scene.Editor();
        Assert.True(Directory.Exists(data + "/Boards"));
        Assert.Equal(0, first.Find("boardItemHolder").transform.childCount);

        NewBoard("Quiz");
        NewBoard("Zwei");
        // A folder with no board file in it must not be listed, so three folders give two items.
        Directory.CreateDirectory(data + "/Boards/Leer");
        Scene scene = Scene.Editor();
        Assert.Equal(2, scene.Find("boardItemHolder").transform.childCount);
        // Item finds the board's child index by name, so the check does not rely on list order.
        Assert.Equal("Quiz", Text(scene, $"boardItemHolder/{Item(scene, "Quiz")}/0"));
        Assert.False(Active(scene, $"boardItemHolder/{Item(scene, "Quiz")}/1"));
    }

    [Fact]
    public void SettingsToggleAndBackToMainEndsTheScene()
    {
        Scene scene = Play(Scene.Editor(), "CreateScript OpenSettings");
        Assert.True(Active(scene, "settingsPanel"));
        Play(scene, "CreateScript CloseSettings");
        Assert.False(Active(scene, "settingsPanel"));
        // A false result from Do is what this test takes as the scene having ended.
        Assert.False(scene.Do("CreateScript BackToMain"));
    }

    [Fact]
    public void BackToMenueRelistsBoards()
    {
        // Going back to the menu rebuilds the list, so the one board just made shows up.
        Scene scene = Play(NewBoard(), "CreateScript BackToMenue");
        Assert.True(Active(scene, "startPanel"));
        Assert.False(Active(scene, "boardPanel"));
        Assert.Equal(1, scene.Find("boardItemHolder").transform.childCount);
    }

    [Fact]
    public void NewBoardSavesBoardAndOneQuestionACell()
    {
        // Three categories of two rows: punkte holds one value per cell, category by category, so
        // 3 × 2 gives six values and six question files.
        Scene scene = NewBoard("Quiz", 3, 2);
        Assert.Contains("\"strafeMultiplier\":0.5", Board());
        Assert.Contains("\"punkte\":[200,300,200,300,200,300]", Board());
        Assert.Equal(6, Directory.GetFiles(data + "/Boards/Quiz/Questions").Length);
        // Q-2-1 is category 2, row 1, whose value is the second row's 300.
        Assert.Contains("\"wert\":300", File.ReadAllText(data + "/Boards/Quiz/Questions/Q-2-1.BLQ"));
        // The grid holds a header plus two cells per category, 3 × 3 = 9 children, laid out column
        // by column: child 3 is the second category's header and child 5 is its 300 cell.
        Assert.Equal(9, scene.Find("boardHolder").transform.childCount);
        Assert.Equal("Empty Category", Text(scene, "boardHolder/3/0"));
        Assert.Equal("300", Text(scene, "boardHolder/5/0"));
        Assert.Equal(0.8f, ColorOf(scene, "boardHolder/5/1").r);
        // Switching to en-US shows that the saved multiplier keeps a dot under either culture,
        // while the inputs elsewhere use a comma, as in "0,5".
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        NewBoard("Dot");
        Assert.Contains("\"strafeMultiplier\":0.5", Board("Dot"));
    }

    [Fact]
    public void InvalidBoardsCreateNothing()
    {
        NewBoard("Quiz");
        // A second board with an existing name is refused and does not overwrite the first, which
        // keeps three categories and two rows; zero categories creates no board at all.
        NewBoard("Quiz", 2, 2);
        NewBoard("Breit", 0, 2);
        Assert.EndsWith("Quiz", Assert.Single(Directory.GetDirectories(data + "/Boards")));
        Assert.Contains("\"rows\":2,", Board());
        Assert.Contains("\"categorieNames\":[\"Empty Category\",\"Empty Category\",\"Empty Category\"]", Board());
    }

    [Fact]
    public void RenamedCategoryIsSavedAndShownWhenTheBoardOpens()
    {
        // Clicking a category header opens the rename panel, and ChangeCatgorieName saves and
        // closes it.
        Scene scene = Play(NewBoard(), "boardHolder/0 Click\ncategorieNameInput text Kunst\nCreateScript ChangeCatgorieName");
        Assert.Equal("Kunst", Text(scene, "boardHolder/0/0"));
        Assert.False(Active(scene, "categorieNamePanel"));
        // Reopening from the list proves the new name reached the disk and was not only shown.
        scene = Play(Scene.Editor(), "boardItemHolder/0 Click");
        Assert.True(Active(scene, "boardPanel"));
        Assert.Equal("Kunst", Text(scene, "boardHolder/0/0"));
        Assert.Equal(0.2f, ColorOf(scene, "boardHolder/1/1").g);
    }

    [Fact]
    public void StandardSettingsShowAndSaveTheBoardAfterACancelledNewBoard()
    {
        // Cancelling a new board must leave the start panel showing and the standard settings
        // panel closed; OpenStandardSettings later opens that panel for an existing board with the
        // name input hidden.
        Scene scene = Play(NewBoard(), "CreateScript BackToMenue\nCreateScript NewBoard\nCreateScript CancelBoardCreation");
        Assert.True(Active(scene, "startPanel") && !Active(scene, "standardSettingsPanel"));
        Play(scene, "boardItemHolder/0 Click\nCreateScript OpenStandardSettings");
        // The multiplier shows with a comma in the test culture, and the typed "0,75" is saved in
        // the JSON as 0.75.
        Assert.Equal("0,5", Text(scene, "strafeMultiplierInput"));
        Assert.False(Active(scene, "nameInput"));
        Assert.Equal(0.7f, scene.Find("standardColorPicker").GetComponent<CUIColorPicker>().Color.b);
        Play(scene, "strafeMultiplierInput text 0,75\nstandardColorPicker Color 0 0 1\nCreateScript SaveBoard");
        Assert.Contains("\"strafeMultiplier\":0.75", Board());
        // Colours are stored as three floats, red, green and blue, in the order typed for the
        // picker.
        Assert.Contains("\"colorQuestion\":[0.0,0.0,1.0]", Board());
        Assert.True(Active(scene, "boardPanel"));
    }

    [Fact]
    public void DeleteAsksThenRemovesAndShiftsIndexes()
    {
        NewBoard("A");
        NewBoard("B");
        NewBoard("C");
        Scene scene = Scene.Editor();
        // Names are read back from the list instead of assuming A and C sit at 0 and 2.
        string first = Text(scene, "boardItemHolder/0/0"), last = Text(scene, "boardItemHolder/2/0");
        // Answering No keeps the folder and hides the confirmation text.
        Play(scene, "boardItemHolder/0 Delete\nCreateScript DeleteBoardNo");
        Assert.True(Directory.Exists(data + "/Boards/" + first));
        Assert.False(Active(scene, "boardDeleteTxt"));
        Play(scene, "boardItemHolder/0 Delete\nCreateScript DeleteBoardYes");
        Assert.False(Directory.Exists(data + "/Boards/" + first));
        // After the first delete the indexes shift, so the last board is found again by name; the
        // confirmation quotes that name.
        Play(scene, $"boardItemHolder/{Item(scene, last)} Delete");
        Assert.Equal($"Do you really want to Delete \"{last}\"?", Text(scene, "boardDeleteTxt"));
        Play(scene, "CreateScript DeleteBoardYes");
        Assert.False(Directory.Exists(data + "/Boards/" + last));
        Assert.Equal(1, scene.Find("boardItemHolder").transform.childCount);
    }

    [Fact]
    public void ExportDeleteAndImportKeepsTheBoard()
    {
        // The line after DownloadBoard is the folder the dialog answers with; the board lands
        // there under its own name with Board.BLB, six question files and the one duel.
        string export = Directory.CreateDirectory(data + "/export").FullName;
        Play(NewBoard(), "boardHolder/0 Click\ncategorieNameInput text Kunst\nCreateScript ChangeCatgorieName\n" +
            "CreateScript OpenDuelPanel\nCreateScript AddDuel\nduelQuestionInput text D\nCreateScript CloseDuelPanel\nCreateScript DownloadBoard\n" + export);
        Assert.True(File.Exists(export + "/Quiz/Board.BLB"));
        Assert.Equal(6, Directory.GetFiles(export + "/Quiz/Questions").Length);
        Assert.Single(Directory.GetFiles(export + "/Quiz/Duels"));

        // Uploading the export folder itself, instead of the board folder inside it, adds no
        // board.
        Scene scene = Play(Scene.Editor(), $"boardItemHolder/0 Delete\nCreateScript DeleteBoardYes\nCreateScript UploadBoard\n{export}");
        Assert.Equal(0, scene.Find("boardItemHolder").transform.childCount);
        // Uploading the Quiz folder brings back the renamed category and copies the duel file into
        // the local Boards folder.
        Play(scene, $"CreateScript UploadBoard\n{export}/Quiz\nboardItemHolder/0 Click");
        Assert.Equal("Kunst", Text(scene, "boardHolder/0/0"));
        Assert.Contains("\"question\":\"D\"", File.ReadAllText(data + "/Boards/Quiz/Duels/Duel-000.BLD"));
    }
}
