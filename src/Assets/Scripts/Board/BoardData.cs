/*
 * Serializable board data: name, category names, row count, cell points, ready and team flags,
 * scoring multipliers and four colours stored as float arrays.
 */
using System;

[Serializable]
public class BoardData {
    public string boardName;
    public string[] categorieNames;
    public int rows;
    public int[] punkte;
    public bool[] ready;
    public bool[] team;
    public bool finished;
    public bool teamModus;
    public float strafeMultiplier;
    public float lastMultiplier;
    public int moreForLast;
    public float[] colorHeader;
    public float[] colorQuestion;
    public float[] colorAnswered;
    public float[] colorDuelQuestion;
}
