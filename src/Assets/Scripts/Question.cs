using System;

[Serializable]
public class Question
{
    public int categorie;
    public int index;
    public bool ready;
    public int wert;
    //0 Buzzer, 1 geschriebene Antworten ohne Buzzer, 2 Lineup
    public int type;
    //Bytes von image, audio, answerImage, answerAudio
    public int[] mediaSize;
    public string question;
    public string[] lineup;
    public string answer;
    public int[] coords;

    public byte[] image;
    public byte[] audio;
    public byte[] answerImage;
    public byte[] answerAudio;
}
