/*
 * Gives each xUnit test a fresh temporary data folder, points the app at it through
 * QUIZ_DATA_PATH, switches to German culture and captures console output. Play feeds a
 * newline-separated script to a Scene and shares one reader with Console.In, so a dialog prompt
 * consumes the line after the command that opened it. Dispose removes the folder and checks the
 * captured output for logged errors. The other helpers read UI state from a scene or build small
 * PNG and MP3 files.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts scenes through the example's code in a temporary data folder; standard input answers file dialogs.
public abstract class SceneTest : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder. Tests must
    /// run one at a time because the environment variable, Console.In and Console.Out set here are
    /// process-wide.
    /// </summary>
    protected readonly string data = Directory.CreateTempSubdirectory("quiz").FullName;
    protected readonly StringWriter output = new StringWriter();
    /// <summary>
    /// A test that expects an Exception: or Error: line sets this to skip the check in Dispose.
    /// </summary>
    protected bool expectLogged;

    protected SceneTest()
    {
        Environment.SetEnvironmentVariable("QUIZ_DATA_PATH", data);
        // German culture writes decimals with a comma, so scripts say wait 0,1 and logged
        // durations read 0,26 s.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        Console.SetOut(output);
    }

    public void Dispose()
    {
        // The folder is deleted before the assertion, so it is removed even when the check fails.
        Directory.Delete(data, true);
        // Multiline lets ^ match at every line start, so one logged error anywhere fails the test,
        // with the full output as the message.
        Assert.False(!expectLogged && Regex.IsMatch(output.ToString(), "^(Exception|Error): ", RegexOptions.Multiline), output.ToString());
    }

    protected static Scene Play(Scene _scene, string _lines)
    {
        var reader = new StringReader(_lines);
        // A command that opens a file dialog reads the next line from this same reader, and Play
        // resumes after that line.
        Console.SetIn(reader);
        string line;
        // The loop stops at the end of the script or as soon as Do returns false. Trailing spaces
        // are trimmed before Do sees a line.
        while ((line = reader.ReadLine()) != null && _scene.Do(line.Trim())) { }
        return _scene;
    }

    /// <summary>
    /// Builds and saves a board in a new editor scene. The defaults give a board named Quiz with 3
    /// columns and 2 rows.
    /// </summary>
    protected static Scene NewBoard(string _name = "Quiz", int _collums = 3, int _rows = 2) => Play(Scene.Editor(),
        $"CreateScript NewBoard\nnameInput text {_name}\ncollumsInput text {_collums}\nrowsInput text {_rows}\nCreateScript SaveBoard");

    protected static string Text(Scene _scene, string _path, int _peer = 0)
    {
        GameObject go = _scene.Find(_path, _peer);
        // An input field reports its own text. Other objects fall back to TMP_Text, and an object
        // with neither throws.
        return go.GetComponent<TMP_InputField>()?.text ?? go.GetComponent<TMP_Text>().text;
    }

    protected static int Item(Scene _scene, string _board)
    {
        Transform holder = _scene.Find("boardItemHolder").transform;
        // Returns the index of the first list entry whose first child shows the board name. First
        // throws when no entry matches.
        return Enumerable.Range(0, holder.childCount).First(i => holder.GetChild(i).GetChild(0).GetComponent<TMP_Text>().text == _board);
    }

    protected static Color ColorOf(Scene _scene, string _path, int _peer = 0) => _scene.Find(_path, _peer).GetComponent<Graphic>().color;

    protected static bool Active(Scene _scene, string _path, int _peer = 0) => _scene.Find(_path, _peer).activeInHierarchy;

    protected string Board(string _name = "Quiz") => File.ReadAllText($"{data}/Boards/{_name}/Board.BLB");

    protected static byte[] Png(int _width, int _height)
    {
        var pixels = new MemoryStream();
        // NoCompression and leaveOpen keep pixels usable after the zlib stream is disposed, which
        // flushes it.
        using (var z = new ZLibStream(pixels, CompressionLevel.NoCompression, true))
        {
            // The fixed seed gives the same pixels on every run.
            var random = new Random(1);
            for (int y = 0; y < _height; y++)
            {
                // Each row starts with a zero filter byte and holds three bytes per pixel, so
                // Png(40, 20) stores 20 rows of 121 bytes.
                z.WriteByte(0);
                z.Write(Enumerable.Range(0, _width * 3).Select(_ => (byte)random.Next(256)).ToArray());
            }
        }
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        void Chunk(string _type, byte[] _data)
        {
            // Reversing BitConverter's little-endian bytes writes lengths and dimensions
            // big-endian.
            png.Write(BitConverter.GetBytes(_data.Length).Reverse().ToArray());
            png.Write(System.Text.Encoding.ASCII.GetBytes(_type));
            png.Write(_data);
            png.Write(new byte[4]);
        }
        // The header holds the width, the height and five fixed bytes. It is followed by the pixel
        // chunk and an empty end chunk.
        Chunk("IHDR", BitConverter.GetBytes(_width).Reverse().Concat(BitConverter.GetBytes(_height).Reverse()).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
        Chunk("IDAT", pixels.ToArray());
        Chunk("IEND", new byte[0]);
        return png.ToArray();
    }

    /// <summary>
    /// Each frame is the same four header bytes followed by 100 zero bytes, so Mp3(10) is 1040
    /// bytes long.
    /// </summary>
    protected static byte[] Mp3(int _frames) => Enumerable.Repeat(new byte[] { 0xFF, 0xFB, 0x10, 0xC0 }.Concat(new byte[100]), _frames).SelectMany(f => f).ToArray();

    protected string MakeFile(string _name, byte[] _bytes)
    {
        // Files go inside the temporary folder, so Dispose removes them too.
        string path = Path.Combine(data, _name);
        File.WriteAllBytes(path, _bytes);
        return path;
    }
}
