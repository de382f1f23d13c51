/*
 * Holds a serializable board description: its name, category names, row count, a finished flag and
 * a multiplier.
 */
using System;

[Serializable]
public class Board
{
    public string boardName;
    public bool finished;
    public string[] categorieNames;
    public int rows;
    public float strafeMultiplier;
}
