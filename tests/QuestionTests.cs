/*
 * Drives the question editor through scripted scene commands on boards made by NewBoard, then
 * checks both the widgets and the JSON written to Board.BLB and Questions/Q-x-y.BLQ. The cells
 * boardHolder/1, /2 and /8 pair with Q-0-0, Q-0-1 and Q-2-1. In the assertions, a cell background
 * with green 0.6 goes with a ready question and green 0.2 with one that is not. Several tests open
 * a second Scene.Editor and select the board again, so what they check was loaded from disk.
 */
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

public class QuestionTests : SceneTest
{
    /// <summary>
    /// Gives the displayed size of an element, which the image tests use to check scaling.
    /// </summary>
    private static Vector2 Size(Scene _scene, string _path) => ((RectTransform)_scene.Find(_path).transform).sizeDelta;

    [Fact]
    public void OpenShowsTheSavedQuestion()
    {
        string png = MakeFile("q.png", Png(40, 20));
        // The image path answers the dialog opened by SelectImage True. The value, question,
        // answer, gold flag and question image are all saved into the first cell.
        Play(NewBoard(), $"boardHolder/1 Click\nwertInput text 250\nfrageInput text Wer?\nantwortInput text Er\ngoldToggle isOn True\nCreateScript SelectImage True\n{png}\nCreateScript SaveQuestionEdit");
        // The new editor scene reloads the board from disk before the cell is opened.
        Scene scene = Play(Scene.Editor(), "boardItemHolder/0 Click\nboardHolder/1 Click");
        Assert.True(Active(scene, "questionEditPanel"));
        Assert.Equal("Categorie: Empty Category", Text(scene, "categorieText"));
        Assert.Equal("250", Text(scene, "wertInput"));
        Assert.Equal("Wer?", Text(scene, "frageInput"));
        Assert.Equal("Er", Text(scene, "antwortInput"));
        Assert.True(scene.Find("goldToggle").GetComponent<UnityEngine.UI.Toggle>().isOn);
        // A 40 by 20 image is shown at 400 by 200, ten times its size with the ratio kept.
        Assert.Equal(new Vector2(400, 200), Size(scene, "frageImageDisplay"));
        Assert.False(Active(scene, "antwortImageDisplay"));
        Assert.False(Active(scene, "frageSoundButton"));
        Assert.Equal("250", Text(scene, "boardHolder/1/0"));
        Assert.Equal(0.6f, ColorOf(scene, "boardHolder/1/1").g);
    }

    [Fact]
    public void SaveMarksReadyOnlyWithValueSomethingToAskAndAnAnswer()
    {
        // A 1 by 1 board has a single cell, so each array in Board.BLB has one entry and that one
        // cell alone decides finished.
        Scene scene = NewBoard("Quiz", 1, 1);
        Play(scene, "boardHolder/1 Click\nfrageInput text F\nCreateScript SaveQuestionEdit");
        Assert.Equal(0.2f, ColorOf(scene, "boardHolder/1/1").g);
        // Adding an answer while the value is 0 still leaves the cell not ready.
        Play(scene, "boardHolder/1 Click\nantwortInput text A\nwertInput text 0\nCreateScript SaveQuestionEdit");
        Assert.Equal(0.2f, ColorOf(scene, "boardHolder/1/1").g);
        Assert.Contains("\"finished\":false", Board());
        // Play trims the trailing space, which leaves the question empty, so value 100 alone does
        // not make the cell ready.
        Play(scene, "boardHolder/1 Click\nwertInput text 100\nfrageInput text \nCreateScript SaveQuestionEdit");
        Assert.Contains("\"ready\":[false]", Board());
        // With value, question and answer all set, saving as type 4 marks the cell ready in both
        // files and finishes the board.
        Play(scene, "boardHolder/1 Click\nfrageInput text F\ntypeDropdown value 4\nCreateScript SaveQuestionEdit");
        Assert.Equal(0.6f, ColorOf(scene, "boardHolder/1/1").g);
        Assert.Contains("\"ready\":[true],\"team\":[true],\"finished\":true,\"teamModus\":true", Board());
        Assert.Contains("\"ready\":true", File.ReadAllText(data + "/Boards/Quiz/Questions/Q-0-0.BLQ"));
        // Clearing the answer turns ready and finished back to false, while the team flag stays
        // true.
        Play(scene, "boardHolder/1 Click\nantwortInput text \nCreateScript SaveQuestionEdit");
        Assert.Contains("\"ready\":[false],\"team\":[true],\"finished\":false", Board());
    }

    [Fact]
    public void LineupEntriesAreDeletedSwappedAndSavedInOrder()
    {
        // After text is typed into a lineup entry, switching back to type 0 brings back the normal
        // fields.
        Scene scene = Play(NewBoard(), "boardHolder/1 Click\ntypeDropdown value 2\nlineupHolder/0/0 text alt\ntypeDropdown value 0");
        Assert.False(Active(scene, "lineupQuestion"));
        Assert.True(Active(scene, "normalQuestion"));
        // The order before the swap is eins, zwei, drei. Each AddLineUp adds the entry that is
        // typed next, and the fourth entry is deleted again.
        Play(scene, "typeDropdown value 2\nlineupHolder/0 Delete\nlineupHolder/0/0 text eins\n" +
            "CreateScript AddLineUp\nlineupHolder/1/0 text zwei\nCreateScript AddLineUp\nlineupHolder/2/0 text drei\nCreateScript AddLineUp\nlineupHolder/3 Delete");
        Assert.Equal(3, scene.Find("lineupHolder").transform.childCount);
        Assert.False(Active(scene, "normalQuestion"));
        // Switch on the first entry makes child 1 of the second entry visible.
        Play(scene, "lineupHolder/0 Switch");
        Assert.True(Active(scene, "lineupHolder/1/1"));
        // Einfuegen on the third entry swaps it with the first, so the saved order is drei, zwei,
        // eins and the child shown by Switch is hidden again.
        Play(scene, "lineupHolder/2 Einfuegen\nfrageInput text F\nantwortInput text A\nCreateScript SaveQuestionEdit");
        Assert.False(Active(scene, "lineupHolder/1/1"));
        Assert.Contains("\"lineup\":[\"drei\",\"zwei\",\"eins\"]", File.ReadAllText(data + "/Boards/Quiz/Questions/Q-0-0.BLQ"));
        // Reopening the cell rebuilds the entries from the saved order.
        Play(scene, "boardHolder/1 Click");
        Assert.Equal("drei", Text(scene, "lineupHolder/0/0"));
    }

    [Fact]
    public void ImagesAreScaledFromTheirSizeAndDeleted()
    {
        string wide = MakeFile("wide.png", Png(100, 20)), tall = MakeFile("tall.png", Png(20, 40));
        // Each path answers the dialog opened just before it. False targets the answer image and
        // True the question image.
        Scene scene = Play(NewBoard(), $"boardHolder/1 Click\nCreateScript SelectImage False\n{wide}\nCreateScript SelectImage True\n{tall}");
        // The expected sizes keep each ratio within 400 wide and 250 high. A 100 by 20 image
        // scaled by 4 gives 400 by 80, and a 20 by 40 image is limited by its height and scaled by
        // 6.25 to 125 by 250.
        Assert.Equal(new Vector2(400, 80), Size(scene, "antwortImageDisplay"));
        Assert.Equal(new Vector2(125, 250), Size(scene, "frageImageDisplay"));
        // Deleting the question image before saving stores image as null.
        Play(scene, "CreateScript DeleteImage True\nCreateScript SaveQuestionEdit");
        Assert.False(Active(scene, "frageImageDisplay"));
        Assert.Contains("\"image\":null", File.ReadAllText(data + "/Boards/Quiz/Questions/Q-0-0.BLQ"));
        // Here the answer image's file length sits in the third mediaSize slot, and the other
        // slots are 0.
        Assert.Contains("\"mediaSize\":[0,0," + new FileInfo(wide).Length + ",0]", File.ReadAllText(data + "/Boards/Quiz/Questions/Q-0-0.BLQ"));
    }

    [Fact]
    public void MapLocationIsStoredInImagePixels()
    {
        string map = MakeFile("map.png", Png(100, 50));
        // A type 3 question is saved with text but no image.
        Play(NewBoard(), "boardHolder/1 Click\ntypeDropdown value 3\nfrageInput text F\nCreateScript SaveQuestionEdit");
        Scene scene = Play(Scene.Editor(), "boardItemHolder/0 Click\nboardHolder/1 Click\nCreateScript OpenPickLocation");
        // Without an image the picker opens but its panel stays hidden, and saving keeps the cell
        // not ready.
        Assert.True(Active(scene, "pickLocation"));
        Assert.False(Active(scene, "pickLocationPanel"));
        Play(scene, "CreateScript SaveQuestionEdit");
        Assert.Equal(0.2f, ColorOf(scene, "boardHolder/1/1").g);
        // The mouse is placed at 100, 50 on a 100 by 50 map before picking, and closing the picker
        // hides the marker.
        Play(scene, $"boardHolder/1 Click\nCreateScript SelectImage True\n{map}\nCreateScript OpenPickLocation\nmouse 100 50\nCreateScript PickLocation\nCreateScript ClosePickLocation");
        Assert.False(Active(scene, "marker"));
        Play(scene, "CreateScript SaveQuestionEdit");
        Assert.Contains("\"coords\":[56,28]", File.ReadAllText(data + "/Boards/Quiz/Questions/Q-0-0.BLQ"));
        Assert.Equal(0.6f, ColorOf(scene, "boardHolder/1/1").g);
        // Reopening the picker shows the marker again at a position taken from the saved coords.
        Play(scene, "boardHolder/1 Click\nCreateScript OpenPickLocation");
        Assert.True(Active(scene, "marker"));
        Assert.Equal(96, scene.Find("marker").transform.localPosition.x);
        Assert.Equal(48, scene.Find("marker").transform.localPosition.y);
    }

    [Fact]
    public void AudioPlaysAndReopensFromMp3AndWav()
    {
        // Ten frames make a 1040-byte file, and the log reports its length with a comma decimal
        // because of the German culture.
        string mp3 = MakeFile("song.mp3", Mp3(10));
        // wait 0,1 gives the sound time to load before it is played. False selects the answer
        // sound.
        Scene scene = Play(NewBoard(), $"boardHolder/1 Click\nCreateScript SelectAudio False\n{mp3}\nwait 0,1\nCreateScript PlayAudio False");
        Assert.True(Active(scene, "antwortSoundButton"));
        Assert.Contains("[audio] playing song (0,26 s)", output.ToString());
        // The second cell gets a question sound that is deleted again, which hides its sound
        // button.
        Play(scene, "CreateScript SaveQuestionEdit\nboardHolder/2 Click\nCreateScript SelectAudio True\n" + mp3 + "\nwait 0,1\nCreateScript DeleteSound True");
        Assert.False(Active(scene, "frageSoundButton"));

        string file = data + "/Boards/Quiz/Questions/Q-0-1.BLQ";
        // The array is 48 bytes long, which matches the 48 written into mediaSize below.
        byte[] wav = { 82, 73, 70, 70, 40, 0, 0, 0, 87, 65, 86, 69, 102, 109, 116, 32, 16, 0, 0, 0, 1, 0, 1, 0, 64, 31, 0, 0, 128, 62, 0, 0, 2, 0, 16, 0, 100, 97, 116, 97, 4, 0, 0, 0, 0, 64, 0, 192 };
        // Replace changes every match. Each null audio field gets the encoded array, and a
        // mediaSize that starts with two zeros gets 48 in its second slot.
        File.WriteAllText(file, File.ReadAllText(file).Replace("\"audio\":null", "\"audio\":\"" + System.Convert.ToBase64String(wav) + "\"").Replace("\"mediaSize\":[0,0,", "\"mediaSize\":[0,48,"));
        // The fresh scene loads the edited file, and right after the click on the first cell the
        // edit panel is not shown yet.
        scene = Play(Scene.Editor(), "boardItemHolder/0 Click\nboardHolder/1 Click");
        Assert.False(Active(scene, "questionEditPanel"));
        // The reloaded answer sound and the injected question sound must both log playing lines,
        // under the names temp and questionSound.
        Play(scene, "wait 0,1\nCreateScript PlayAudio False\nboardHolder/2 Click\nCreateScript PlayAudio True");
        Assert.True(Active(scene, "frageSoundButton"));
        Assert.Contains("[audio] playing temp", output.ToString());
        Assert.Contains("[audio] playing questionSound", output.ToString());
    }

    [Fact]
    public void QuestionIsExportedAndImportedIntoAnotherCell()
    {
        string export = Directory.CreateDirectory(data + "/export").FullName, png = MakeFile("q.png", Png(40, 20));
        // The export folder answers the dialog opened by DownloadQuestion, which writes Q-0-0.BLQ
        // there before the cell is saved.
        Scene scene = Play(NewBoard(), $"boardHolder/1 Click\nfrageInput text Wer?\nCreateScript SelectImage True\n{png}\nCreateScript DownloadQuestion\n{export}\nCreateScript SaveQuestionEdit");
        Assert.True(File.Exists(export + "/Q-0-0.BLQ"));
        // The one-byte file is rejected: the loading screen is gone and cell 8's question stays
        // empty.
        Play(scene, $"boardHolder/8 Click\nCreateScript UploadQuestion\n{MakeFile("kein.BLQ", new byte[] { 65 })}");
        Assert.False(Active(scene, "loadingScreen"));
        Assert.Equal("", Text(scene, "frageInput"));
        // Importing the exported file fills cell 8 with the question and its scaled image.
        Play(scene, $"CreateScript UploadQuestion\n{export}/Q-0-0.BLQ");
        Assert.Equal("Wer?", Text(scene, "frageInput"));
        Assert.Equal(new Vector2(400, 200), Size(scene, "frageImageDisplay"));
        // No save follows the import, so the upload itself writes Q-2-1.BLQ.
        Assert.Contains("\"question\":\"Wer?\"", File.ReadAllText(data + "/Boards/Quiz/Questions/Q-2-1.BLQ"));
    }
}
