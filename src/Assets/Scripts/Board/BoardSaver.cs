/*
 * Reads and writes a board as JSON files: Board.BLB in the board folder, questions under Questions
 * and duels under Duels. LoadBoard and SaveBoard remember that folder in boardPath, which the
 * question and duel calls without a path then use, so one of them must run first.
 */
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public static class BoardSaver {
    private static string boardPath;

    public static BoardData LoadBoard(string _path) {
        boardPath = _path;
        return Load<BoardData>(_path + "/Board.BLB");
    }

    public static void SaveBoard(BoardData _board) {
        boardPath = Application.persistentDataPath + "/Boards/" + _board.boardName;
        SaveBoardToPath(_board, boardPath);
    }

    public static void SaveBoardToPath(BoardData _board, string _path) {
        // Both subfolders are created even while empty.
        Directory.CreateDirectory(_path + "/Questions");
        Directory.CreateDirectory(_path + "/Duels");
        File.WriteAllText(_path + "/Board.BLB", JsonConvert.SerializeObject(_board));
    }

    public static Question LoadQuestion(string _name) {
        return LoadQuestionFromPath(boardPath + "/Questions/" + _name + ".BLQ");
    }

    public static void SaveQuestion(Question _question) {
        SaveQuestionToPath(_question, boardPath + "/Questions");
    }

    public static void SaveQuestionToPath(Question _question, string _path) {
        Directory.CreateDirectory(_path);
        // The file name comes from category and index: category 2, index 4 gives Q-2-4.BLQ.
        // LoadQuestion expects this name without folder or extension.
        File.WriteAllText(_path + $"/Q-{_question.categorie}-{_question.index}.BLQ", JsonConvert.SerializeObject(_question));
    }

    public static Question LoadQuestionFromPath(string _path) {
        return Load<Question>(_path);
    }

    public static Duel LoadDuel(int _index) {
        // The index is padded to three digits, so 7 becomes Duel-007.BLD, matching SaveDuelToPath.
        return LoadDuelFromPath(boardPath + $"/Duels/Duel-{_index:000}.BLD");
    }

    public static void SaveDuel(Duel _duel) {
        SaveDuelToPath(_duel, boardPath + "/Duels");
    }

    public static void SaveDuelToPath(Duel _duel, string _path) {
        Directory.CreateDirectory(_path);
        File.WriteAllText(_path + $"/Duel-{_duel.index:000}.BLD", JsonConvert.SerializeObject(_duel));
    }

    public static Duel LoadDuelFromPath(string _path) {
        return Load<Duel>(_path);
    }

    /// <summary>
    /// Any failure, such as a missing file or unreadable JSON, yields null instead of an exception;
    /// Program relies on that null to detect a missing board.
    /// </summary>
    private static T Load<T>(string _path) where T : class {
        try {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(_path));
        } catch { return null; }
    }
}
