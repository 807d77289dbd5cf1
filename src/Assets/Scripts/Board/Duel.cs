/*
 * Serializable duel: index, board cell, question and answer phrases.
 */
using System;

[Serializable]
public class Duel {
    public int index;
    public int collum;
    public int row;
    public string question;
    public string[] phrases;
}
