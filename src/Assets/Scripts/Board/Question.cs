/*
 * Serializable record of one board question, written to and read from JSON by BoardSaver, together
 * with the question types it may have.
 */
using System;

[Serializable]
public class Question {
    public int categorie;
    public int index;
    public QuestionType type;
    public int wert;
    public bool gold;
    public bool ready;
    public string question;
    public string answer;
    public string[] lineup;
    public int[] coords;
    public byte[] image;
    public byte[] audio;
    public byte[] answerImage;
    public byte[] answerAudio;
    public int[] mediaSize;
    public bool[] newAudio;

    public Question() {
    }

    /// <summary>
    /// Copies everything except the four media byte arrays, which stay null; the arrays it does
    /// copy are shared with the source rather than cloned.
    /// </summary>
    public Question(Question _question) {
        categorie = _question.categorie;
        index = _question.index;
        type = _question.type;
        wert = _question.wert;
        gold = _question.gold;
        ready = _question.ready;
        question = _question.question;
        answer = _question.answer;
        lineup = _question.lineup;
        coords = _question.coords;
        mediaSize = _question.mediaSize;
        newAudio = _question.newAudio;
    }
}

public enum QuestionType {
    Buzzer,
    Guess,
    Lineup,
    Map,
    TrustBuzzer,
    Teamoji
}
