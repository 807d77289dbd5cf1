/*
 * xUnit tests for the duel editor panel of a board named Quiz: adding, opening, moving, deleting,
 * downloading and uploading duels. Results are checked through the panel's texts and the
 * Duel-NNN.BLD files under the board's Duels folder. In duelHolder, the duel with index i is child
 * i + 1, because child 0 is not a duel, so three duels give four children.
 */
using System.IO;
using Xunit;

public class DuelTests : SceneTest
{
    /// <summary>
    /// Reads the file of duel _index, padded to three digits: 3 gives Duel-003.BLD.
    /// </summary>
    private string Duel(int _index) => File.ReadAllText($"{data}/Boards/Quiz/Duels/Duel-{_index:000}.BLD");

    /// <summary>
    /// Adds three duels and edits each one right after AddDuel opens it: A at column 0, row 0 with
    /// answer a; B moved to column 1; C moved to row 1 with answer c.
    /// </summary>
    private static Scene ThreeDuels(Scene _scene = null) => Play(_scene ?? NewBoard(), "CreateScript OpenDuelPanel\n" +
        "CreateScript AddDuel\nduelQuestionInput text A\nduelAnswerHolder/0/0 text a\n" +
        "CreateScript AddDuel\nduelQuestionInput text B\nduelCollumDropdown value 1\n" +
        "CreateScript AddDuel\nduelQuestionInput text C\nduelRowDropdown value 1\nduelAnswerHolder/0/0 text c");

    [Fact]
    public void DuelsAreAddedListedAndOpened()
    {
        Scene scene = Play(NewBoard(), "CreateScript OpenDuelPanel");
        Assert.True(Active(scene, "duelPanel"));
        // With no duel yet, the question input stays hidden.
        Assert.False(Active(scene, "duelQuestionInput"));
        Play(ThreeDuels(scene), "CreateScript CloseDuelPanel");
        Assert.Contains("\"collum\":1,\"row\":0,\"question\":\"B\"", Duel(1));
        scene = Play(Scene.Editor(), "boardItemHolder/0 Click\nCreateScript OpenDuelPanel");
        Assert.Equal("A", Text(scene, "duelQuestionInput"));
        // The label joins the category name with the cell's value: B's cell is row 0, worth 200,
        // and C's cell is row 1, worth 300.
        Assert.Equal("Empty Category: 200", Text(scene, "duelHolder/2/0"));
        Assert.Equal("Empty Category: 300", Text(scene, "duelHolder/3/0"));
        // Editing A and then clicking another duel must save A first, as Duel(0) shows.
        Play(scene, "duelQuestionInput text A2\nduelHolder/3 Click");
        Assert.Equal("C", Text(scene, "duelQuestionInput"));
        Assert.Equal("c", Text(scene, "duelAnswerHolder/0/0"));
        Assert.Contains("\"question\":\"A2\"", Duel(0));
    }

    [Fact]
    public void DropdownsMoveTheOpenDuel()
    {
        // Cell 5 is the second category's second row; its new value 333 must show in the duel
        // label once the duel sits there, and changing the column must keep the row choice.
        Scene scene = Play(NewBoard(), "boardHolder/5 Click\nwertInput text 333\nCreateScript SaveQuestionEdit\nCreateScript OpenDuelPanel\nCreateScript AddDuel\nduelRowDropdown value 1\nduelCollumDropdown value 1");
        Assert.Equal("Empty Category: 333", Text(scene, "duelHolder/1/0"));
        Assert.Equal(1, scene.Find("duelRowDropdown").GetComponent<TMPro.TMP_Dropdown>().value);
        Play(scene, "CreateScript CloseDuelPanel");
        Assert.Contains("\"collum\":1,\"row\":1", Duel(0));
    }

    [Fact]
    public void AnswersAreAddedDeletedAndMoved()
    {
        // The script needs row 0 to still exist after the new duel's answer is deleted; the
        // fourth, empty answer is deleted again, leaving eins, zwei, drei.
        Scene scene = Play(NewBoard(), "CreateScript OpenDuelPanel\nCreateScript AddDuel\nduelAnswerHolder/0 Delete\nduelAnswerHolder/0/0 text eins\n" +
            "CreateScript AddDuelAnswer\nduelAnswerHolder/1/0 text zwei\nCreateScript AddDuelAnswer\nduelAnswerHolder/2/0 text drei\n" +
            "CreateScript AddDuelAnswer\nduelAnswerHolder/3 Delete\nduelAnswerHolder/2 Switch");
        // After Switch on drei, row 0's second child must be active so that row can take
        // Einfuegen.
        Assert.True(Active(scene, "duelAnswerHolder/0/1"));
        Play(scene, "duelAnswerHolder/0 Einfuegen\nCreateScript CloseDuelPanel");
        // Einfuegen puts the switched answer in front of the clicked one: drei moved before eins
        // gives drei, eins, zwei.
        Assert.Contains("\"phrases\":[\"drei\",\"eins\",\"zwei\"]", Duel(0));
        Play(scene, "CreateScript OpenDuelPanel\nduelAnswerHolder/0 Switch\nduelAnswerHolder/2 Einfuegen\nCreateScript CloseDuelPanel");
        // Moving drei from position 0 in front of zwei at position 2 gives eins, drei, zwei.
        Assert.Contains("\"phrases\":[\"eins\",\"drei\",\"zwei\"]", Duel(0));
    }

    [Fact]
    public void DeleteKeepsTheLaterDuelsInOrder()
    {
        // Answering No keeps all three files.
        Scene scene = Play(ThreeDuels(), "duelHolder/2 Delete\nCreateScript DeleteDuelNo");
        Assert.Equal(3, Directory.GetFiles(data + "/Boards/Quiz/Duels").Length);
        // Deleting B moves C from index 2 to 1 along with its file, so two files remain and
        // Duel(1) holds C with its column, row and answer.
        Play(scene, "duelHolder/2 Delete\nCreateScript DeleteDuelYes\nduelHolder/2 Delete\nCreateScript DeleteDuelNo\nCreateScript CloseDuelPanel");
        Assert.Equal(2, Directory.GetFiles(data + "/Boards/Quiz/Duels").Length);
        Assert.Contains("\"question\":\"A\",\"phrases\":[\"a\"]", Duel(0));
        Assert.Contains("\"index\":1,\"collum\":0,\"row\":1,\"question\":\"C\",\"phrases\":[\"c\"]", Duel(1));
        // Reopened, the holder has the non-duel child plus two duels, and child 2 is C.
        scene = Play(Scene.Editor(), "boardItemHolder/0 Click\nCreateScript OpenDuelPanel\nduelHolder/2 Click");
        Assert.Equal(3, scene.Find("duelHolder").transform.childCount);
        Assert.Equal("C", Text(scene, "duelQuestionInput"));
    }

    [Fact]
    public void DuelIsDownloadedAndUploadedAsNewDuel()
    {
        string export = Directory.CreateDirectory(data + "/export").FullName;
        // A one-byte file is not a duel, and the failed upload must not leave the loading screen
        // up.
        Scene scene = Play(ThreeDuels(), $"duelHolder/1 Click\nCreateScript DownloadDuel\n{export}\nCreateScript UploadDuel\n{MakeFile("kein.BLD", new byte[] { 65 })}");
        Assert.False(Active(scene, "loadingScreen"));
        // The downloaded A comes back as a new duel with index 3, so the holder grows to five
        // children.
        Play(scene, $"CreateScript UploadDuel\n{export}/Duel-000.BLD");
        Assert.Equal(5, scene.Find("duelHolder").transform.childCount);
        Assert.Equal("A", Text(scene, "duelQuestionInput"));
        Assert.Contains("\"index\":3,\"collum\":0,\"row\":0,\"question\":\"A\",\"phrases\":[\"a\"]", Duel(3));
    }
}
