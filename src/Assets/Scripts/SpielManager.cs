/*
 * Runs a networked quiz board game with Mirror: the server acts as the host who drives play, and
 * clients are players who buzz in. In the lobby the host picks a saved board while clients submit
 * names, and each client's place in the shared name list becomes its player ID. Starting the game
 * sends the board and question text to everyone in one RPC, then streams each question's image and
 * audio bytes in chunks. Two rounds of ready counts on the server decide when the loading screen
 * closes. During play the host opens a question, reveals text, images, audio and lineup entries
 * through paired public methods and ClientRpcs, and judges buzzes that change scores on every
 * instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// One component holds both the host and the player UI, and isServer decides which half each
/// instance shows and uses.
/// </summary>
public class SpielManager : NetworkBehaviour, IManager
{
    [SerializeField]private GameObject nameInputFeld;

    [SerializeField]private GameObject loadingScreen;

    [SerializeField]private GameObject lobbyPanel;
    [SerializeField]private GameObject hostPanel;
    [SerializeField]private GameObject playerPanel;

    [Header ("Name Input Feld")]
    [SerializeField]private TMP_InputField nameInput;

    [Header ("Lobby")]
    [SerializeField]private GameObject playerLobbyItemPrefab;
    [SerializeField]private Transform playerLobbyItemHolder;

    [SerializeField]private GameObject hostLobbyUI;
    [SerializeField]private TMP_Text playerLobbyText;
    [SerializeField]private GameObject boardItemPrefab;
    [SerializeField]private Transform boardItemHolder;

    /// <summary>
    /// Holds the loaded board; the host reads it from disk in StartGame and clients receive it in
    /// SendStandardBoardDataRPC.
    /// </summary>
    private Board board;
    /// <summary>
    /// Indexed questions[category][row]. The host fills it from disk; clients rebuild it from the
    /// flat array sent at start.
    /// </summary>
    private List<List<Question>> questions;
    private string myName;

    [Header ("Game")] 
    [SerializeField]private GameObject headerPrefab;
    [SerializeField]private GameObject questionPrefab;
    [SerializeField]private Color questionActiveColor;
    [SerializeField]private Color questionInactiveColor;

    [SerializeField]private AudioSource audioSource;

    /// <summary>
    /// Position of the open question. The host sets it in QuestionClick and clients set it in
    /// ShowQuestionPanelRPC.
    /// </summary>
    private int currCol;
    private int currRow;

    /// <summary>
    /// Board buttons in the same [category][row] layout, used to grey out questions that have been
    /// closed.
    /// </summary>
    private List<List<BoardButtonScript>> boardButtonScripts;

    [Header ("Player UI")]
    [SerializeField]private GameObject boardPanel;
    [SerializeField]private GameObject questionPanel;

    [SerializeField]private Transform playerBoardHolder;

    [SerializeField]private GameObject playerItemPrefab;
    [SerializeField]private Transform playerItemHolder;

    [SerializeField]private Image buzzer;
    [SerializeField]private TMP_InputField inputField;

    [SerializeField]private TMP_Text categorieTxt;
    [SerializeField]private TMP_Text wertTxt;

    [SerializeField]private RawImage questionImage;
    [SerializeField]private TMP_Text frageTxt;

    [SerializeField]private GameObject antwortObj;
    [SerializeField]private TMP_Text antwortTXT;

    [SerializeField]private GameObject lineupPrefab;
    [SerializeField]private Transform lineupHolder;

    [SerializeField]private Color buzzerActive;
    [SerializeField]private Color buzzerDeactive;
    [SerializeField]private Color buzzerPressed;

    private Texture2D questionTexture;
    private Texture2D answerTexture;
    private AudioClip questionAudio;
    private AudioClip answerAudio;
    
    [Header ("HostUI")]
    [SerializeField]private GameObject hostBoardPanel;
    [SerializeField]private GameObject hostQuestionPanel;

    [SerializeField]private Transform hostBoardHolder;

    [SerializeField]private GameObject playerHostItemPrefab;
    [SerializeField]private Transform playerHostItemHolder;

    [SerializeField]private TMP_Text hostCategorieTxt;
    [SerializeField]private TMP_Text hostWertTxt;

    [SerializeField]private TMP_Text hostFrageTxt;
    [SerializeField]private TMP_Text hostAntwortTXT;

    [SerializeField]private RawImage hostQuestionImage;

    [SerializeField]private Transform hostLineupHolder;
    
    [SerializeField]private GameObject showQuestionPanelBtn;

    [SerializeField]private GameObject AllShowBtns;

    [SerializeField]private GameObject showQuestionTextBtn;

    [SerializeField]private GameObject showQuestionImageBtn;

    [SerializeField]private GameObject showNewLineupBtn;

    [SerializeField]private GameObject playQuestionSoundBtns;

    [SerializeField]private GameObject showAnswerImageBtn;

    [SerializeField]private GameObject playAnswerSoundBtns;

    [SerializeField]private GameObject decideCorrectness;

    [SerializeField]private GameObject closeQuestionBtn;
    [SerializeField]private GameObject endQuestionBtn;

    [SerializeField]private TMP_InputField customQuestionAudio;
    [SerializeField]private TMP_InputField customAnswerAudio;

    /// <summary>
    /// Player names in join order. A player's index here is its playerID, and playerPunkte and
    /// playerItems use the same index.
    /// </summary>
    private List<string> playerNames = new List<string>();
    private List<int> playerPunkte = new List<int>();
    /// <summary>
    /// Counts ready commands on the server. A count above playerNames.Count means every player plus
    /// the host has reported.
    /// </summary>
    private int ready = 0;
    /// <summary>
    /// On the server this counts chunks sent; on clients it counts chunks received.
    /// </summary>
    private int packets = 0;
    private List<PlayerItemScript> playerItems = new List<PlayerItemScript>();
    private string currBoardName = "";

    /// <summary>
    /// True while the server accepts a buzz; the first accepted buzz clears it.
    /// </summary>
    private bool buzzerFrei;
    /// <summary>
    /// Index of the player whose buzz was accepted last; Correct and Incorrect score this player.
    /// </summary>
    private int buzzered;

    /// <summary>
    /// Index of the last revealed lineup entry, -1 before the first one.
    /// </summary>
    private int currLineup;

    /// <summary>
    /// Set by StartGame so that late joiners are turned away through GetStartedTRPC.
    /// </summary>
    private bool started;

    /// <summary>
    /// This client's index in playerNames, assigned in PlayerJoinTRPC.
    /// </summary>
    private int playerID;

    /// <summary>
    /// Host-side lineup texts for the open question, in the same order as its lineup array.
    /// </summary>
    private List<TMP_Text> lineups;

    /// <summary>
    /// Per-player lock for the open question, reset to all false in QuestionClick; buzzes from
    /// locked players are ignored.
    /// </summary>
    private bool[] buzzerGesperrt;
    
    /// <summary>
    /// The server shows the board picker, while clients first ask whether a game is already running
    /// and then show the name field.
    /// </summary>
    void Start()
    {
        playerLobbyText.text = "";
        if (isServer)
        {
            hostLobbyUI.SetActive(true);
            LoadDirectories();
        }
        else
        {
            GetStartedCMD();
            hostLobbyUI.SetActive(false);
            nameInputFeld.SetActive(true);
        }

    }

    #region Lobby

    #region Started

    [Command (requiresAuthority = false)]
    void GetStartedCMD(NetworkConnectionToClient sender = null)
    {
        // Replies only to the asking connection, with the current started flag.
        GetStartedTRPC(sender, started);
    }

    [TargetRpc]
    void GetStartedTRPC(NetworkConnection target,bool _started)
    {
        if (_started)
        {
            // A game is already running, so the joining client loads scene 0 instead of entering
            // the lobby.
            SceneManager.LoadScene(0);
        }
    }

    #endregion

    #region Boards

    void LoadDirectories()
    {
        // Directory.GetDirectories throws if the Boards folder does not exist. Each subfolder is
        // tried as a board, and one that loads as null or is not marked finished gets no list
        // item.
        string[] directories = Directory.GetDirectories(Application.persistentDataPath + "/Boards");
        for (int i = 0; i < directories.Length; i++)
        {
            Board temp = BoardSaver.LoadBoard(directories[i]);
            if (temp != null && temp.finished)
            {
                GameObject temp2 = Instantiate(boardItemPrefab, boardItemHolder);
                temp2.GetComponent<BoardItemScript>().SetUp(temp.boardName, Color.white);
            }
        }
    }

    #endregion

    #region Name Input

    public void SubmitName()
    {
        nameInputFeld.SetActive(false);
        // myName has to be set before the command, because PlayerJoinTRPC announces it back to the
        // server.
        myName= nameInput.text;
        PlayerJoinCMD();
    }
    
    #endregion

    #region PlayerJoin

    [Command (requiresAuthority = false)]
    void PlayerJoinCMD(NetworkConnectionToClient sender = null)
    {
        // Sends the names known so far and the picked board only to the joining connection.
        PlayerJoinTRPC(sender, playerNames.ToArray(), currBoardName);
    }

    [TargetRpc]
    void PlayerJoinTRPC(NetworkConnection target,string[] _namen,string _currBoardName)
    {
        // The joiner's ID is the number of names already listed. With two players present it gets
        // 2, which is the index its own name takes when PlayerJoinedRPC appends it.
        playerID = _namen.Length;
        for (int i = 0; i < playerID; i++)
        {
            GameObject temp = Instantiate(playerLobbyItemPrefab, playerLobbyItemHolder);
            temp.GetComponent<PlayerItemScript>().nameText.text = _namen[i];
            playerNames.Add(_namen[i]);
            playerPunkte.Add(0);
        }
        playerLobbyText.text = _currBoardName;
        // The own name is announced only after the existing list has been copied, so it lands
        // after those names.
        PlayerJoinedCMD(myName);
    }

    [Command (requiresAuthority = false)]
    void PlayerJoinedCMD(string _name)
    {
        PlayerJoinedRPC(_name);
    }

    [ClientRpc]
    void PlayerJoinedRPC(string _name)
    {
        // Clients that have not submitted a name skip this, because PlayerJoinTRPC hands them the
        // whole list later; the host records every name.
        if (!isServer && myName == null) return;
        playerNames.Add(_name);
        playerPunkte.Add(0);
        GameObject temp = Instantiate(playerLobbyItemPrefab, playerLobbyItemHolder);
        temp.GetComponent<PlayerItemScript>().nameText.text = _name;
    }
    
    #endregion

    #region BoardClick

    public void BoardClick(string name)
    {
        // Only the host's value is used; StartGame does nothing while it is still empty.
        currBoardName = name;
        BoardClickRPC(name);
    }

    [ClientRpc]
    void BoardClickRPC(string _name)
    {
        // The host already has the name, so only clients display it.
        if (isServer) return;
        playerLobbyText.text = _name;
    }

    #endregion

    #region StartGame

    public void StartGame()
    {
        if (currBoardName == "") return;
        
        started = true;
        
        // The board folder is found by the picked name under persistentDataPath/Boards.
        board = BoardSaver.LoadBoard(Application.persistentDataPath + "/Boards/" + currBoardName);

        questions = new List<List<Question>>();
        for (int i = 0; i < board.categorieNames.Length; i++)
        {
            questions.Add(new List<Question>());
            for (int j = 0; j < board.rows; j++)
            {
                // Each question is loaded by the name Q-category-row, for example Q-2-3 for
                // category 2, row 3.
                questions[i].Add(BoardSaver.LoadQuestion("Q-" + i + "-" + j));
            }
        }
        
        StartGameRPC();
    }

    [ClientRpc]
    void StartGameRPC()
    {
        lobbyPanel.SetActive(false);
        loadingScreen.SetActive(true);
        if (isServer)
        {
            hostPanel.SetActive(true);
            // Flattened by category: entry i*rows+j, so with 5 rows, category 2 row 3 sits at
            // index 13. The media byte arrays are nulled on the copies, so this RPC carries only
            // text, values and mediaSize, and the bytes follow in chunks from StartSendingBigData.
            Question[] qs = new Question[board.categorieNames.Length*board.rows];
            for (int i = 0; i < board.categorieNames.Length; i++)
            {
                for (int j = 0; j < board.rows; j++)
                {
                    qs[i*board.rows+j] = new Question();
                    qs[i*board.rows+j].categorie = i;
                    qs[i*board.rows+j].index = j;
                    qs[i*board.rows+j].ready = true;
                    qs[i*board.rows+j].wert = questions[i][j].wert;
                    qs[i*board.rows+j].type = questions[i][j].type;
                    qs[i*board.rows+j].mediaSize = questions[i][j].mediaSize;
                    qs[i*board.rows+j].question = questions[i][j].question;
                    qs[i*board.rows+j].lineup = questions[i][j].lineup;
                    qs[i*board.rows+j].answer = questions[i][j].answer;
                    qs[i*board.rows+j].coords = questions[i][j].coords;
                    
                    qs[i*board.rows+j].image = null;
                    qs[i*board.rows+j].audio = null;
                    qs[i*board.rows+j].answerImage = null;
                    qs[i*board.rows+j].answerAudio = null;
                }
            }
            
            SendStandardBoardDataRPC(board, qs);
        }
        else
        {
            playerPanel.SetActive(true);
        }
    }

    [ClientRpc]
    void SendStandardBoardDataRPC(Board _board,Question[] _questions)
    {
        if (isServer)
        {
            // The host keeps its own full questions list and only builds its UI.
            SetUpHost();
        }
        else
        {
            board = _board;
            questions = new List<List<Question>>();
            for (int i = 0; i < board.categorieNames.Length; i++)
            {
                questions.Add(new List<Question>());
                for (int j = 0; j < board.rows; j++)
                {
                    questions[i].Add(_questions[i * board.rows + j]);
                    
                    // mediaSize holds byte counts in the order image, audio, answer image, answer
                    // audio. Each non-zero count gets an empty buffer of that size for
                    // SendBigDataRPC to fill.
                    if(questions[i][j].mediaSize[0]>0)questions[i][j].image = new byte[questions[i][j].mediaSize[0]];
                    if(questions[i][j].mediaSize[1]>0)questions[i][j].audio = new byte[questions[i][j].mediaSize[1]];
                    if(questions[i][j].mediaSize[2]>0)questions[i][j].answerImage = new byte[questions[i][j].mediaSize[2]];
                    if(questions[i][j].mediaSize[3]>0)questions[i][j].answerAudio = new byte[questions[i][j].mediaSize[3]];
                }
            }
            
            SetUpPlayer();
        }
    }

    void SetUpHost()
    {
        int cat = board.categorieNames.Length;
        int row = board.rows;
        
        // Cells and gaps add up to the holder size. Across, cat cells of 1300/(cat+0.5) plus cat-1
        // gaps of 1300/((cat+0.5)(cat-1)2) make 1300. With 6 categories and 5 rows that gives
        // cells of 200 by about 107.7 and gaps of 20 by about 10.8, with the header counted as an
        // extra row.
        hostBoardHolder.GetComponent<GridLayoutGroup>().cellSize =
            new Vector2(1300 / (cat+0.5f), 700 / (row+1.5f));
        hostBoardHolder.GetComponent<GridLayoutGroup>().spacing = 
            new Vector2(1300 / ((cat+0.5f) * (cat-1) * 2), 700 / ((row+1.5f) * row * 2));
        
        boardButtonScripts = new List<List<BoardButtonScript>>();
        // Each category adds its header and then its buttons in row order, so the grid's fill
        // order decides where they appear.
        for (int i = 0; i < cat; i++)
        {
            boardButtonScripts.Add(new List<BoardButtonScript>());
            HeaderButtonScript temp = Instantiate(headerPrefab,hostBoardHolder).GetComponent<HeaderButtonScript>();
            temp.background.color = Color.white;
            temp.nameText.text = board.categorieNames[i];
            temp.collum = i;
            for (int j = 0; j < row; j++)
            {
                BoardButtonScript temp2 = Instantiate(questionPrefab,hostBoardHolder).GetComponent<BoardButtonScript>();
                boardButtonScripts[i].Add(temp2);
                temp2.background.color = questionActiveColor;
                temp2.wertTxt.text = questions[i][j].wert.ToString();
                temp2.collum = i;
                temp2.row = j;
            }
        }
        
        //Punktetafel
        for (int i = 0; i < playerNames.Count; i++)
        {
            // One score row per player in join order, so playerItems lines up with playerNames.
            PlayerItemScript temp = Instantiate(playerHostItemPrefab,playerHostItemHolder).GetComponent<PlayerItemScript>();
            playerItems.Add(temp);
            temp.nameText.text = playerNames[i];
            temp.punkteInput.text = playerPunkte[i].ToString();
        }
        
        // Reports that the board UI is built; the media upload waits until everyone has done this.
        SendFirstReadyCMD();
    }

    void SetUpPlayer()
    {
        int cat = board.categorieNames.Length;
        int row = board.rows;
        
        // Same sizing rule as the host board, fitted to 1500 by 750.
        playerBoardHolder.GetComponent<GridLayoutGroup>().cellSize =
            new Vector2(1500 / (cat+0.5f), 750 / (row+1.5f));
        playerBoardHolder.GetComponent<GridLayoutGroup>().spacing = 
            new Vector2(1500 / ((cat+0.5f) * (cat-1) * 2), 750 / ((row+1.5f) * row * 2));
        
        boardButtonScripts = new List<List<BoardButtonScript>>();
        for (int i = 0; i < cat; i++)
        {
            boardButtonScripts.Add(new List<BoardButtonScript>());
            HeaderButtonScript temp = Instantiate(headerPrefab,playerBoardHolder).GetComponent<HeaderButtonScript>();
            temp.nameText.text = board.categorieNames[i];
            temp.collum = i;
            for (int j = 0; j < row; j++)
            {
                BoardButtonScript temp2 = Instantiate(questionPrefab,playerBoardHolder).GetComponent<BoardButtonScript>();
                boardButtonScripts[i].Add(temp2);
                temp2.background.color = questionActiveColor;
                temp2.wertTxt.text = questions[i][j].wert.ToString();
                temp2.collum = i;
                temp2.row = j;
            }
        }

        //Punktetafel
        for (int i = 0; i < playerNames.Count; i++)
        {
            PlayerItemScript temp = Instantiate(playerItemPrefab,playerItemHolder).GetComponent<PlayerItemScript>();
            playerItems.Add(temp);
            temp.nameText.text = playerNames[i];
            temp.punkte.text = playerPunkte[i].ToString();
        }
        
        // Reports that the board UI is built; the media upload waits until everyone has done this.
        SendFirstReadyCMD();
    }
    
    /// <summary>
    /// Needs playerNames.Count + 1 calls, one from each player and one from the host. With 3
    /// players the fourth call resets the count and starts the upload.
    /// </summary>
    [Command (requiresAuthority = false)]
    void SendFirstReadyCMD()
    {
        ready++;
        if (ready > playerNames.Count)
        {
            ready = 0;
            StartSendingBigData();
        }
    }

    /// <summary>
    /// Walks every question and media slot, sends each non-empty buffer in pieces of at most
    /// 500,000 bytes together with the offset they belong at, and then tells clients how many
    /// pieces were sent.
    /// </summary>
    void StartSendingBigData()
    {
        for (int col = 0; col < board.categorieNames.Length; col++)
        {
            for (int row = 0; row < board.rows; row++)
            {
                //währends sendens lagert der Spieler die daten in die Question row col ab
                for (int mediaIndex = 0; mediaIndex < 4; mediaIndex++)
                {
                    
                    if (questions[col][row].mediaSize[mediaIndex] > 0)
                    {
                        //das daten object in kleinere packet aufteilen
                        byte[] mediaData;
                        if (mediaIndex == 0) mediaData = questions[col][row].image;
                        else if (mediaIndex == 1) mediaData = questions[col][row].audio;
                        else if (mediaIndex == 2) mediaData = questions[col][row].answerImage;
                        else mediaData = questions[col][row].answerAudio;


                        int length = questions[col][row].mediaSize[mediaIndex];

                        int startIndex = 0;

                        // For example, 1,200,000 bytes go out as 500,000 at offset 0, 500,000 at
                        // 500,000 and 200,000 at 1,000,000, adding 3 to packets.
                        while (length > 0)
                        {
                            packets++;
                            if (length > 500_000)
                            {
                                byte[] temp = new byte[500_000];
                                Array.Copy(mediaData, startIndex, temp, 0, 500_000);
                                SendBigDataRPC(col, row, mediaIndex, startIndex, temp);
                                length -= 500_000;
                                startIndex += 500_000;
                            }
                            else
                            {
                                byte[] temp = new byte[length];
                                Array.Copy(mediaData, startIndex, temp, 0, length);
                                SendBigDataRPC(col, row, mediaIndex, startIndex, temp);
                                length = 0;
                            }
                        }
                    }
                }
            }
        }

        // packets is a running total over every question and media slot.
        SendSecondReadyRequestRPC(packets);
    }

    /// <summary>
    /// Copies a chunk into the buffer that was preallocated from mediaSize, starting at its offset.
    /// The media index follows the same order as mediaSize, and each call counts one received
    /// chunk.
    /// </summary>
    [ClientRpc]
    void SendBigDataRPC(int _col, int _row, int _media, int _startIndex,byte[] _data)
    {
        //die Daten werden an die Richtige Stelle in Questions kopiert
        if (_media == 0)
        {
            for (int i = 0; i < _data.Length; i++)
            {
                questions[_col][_row].image[i+_startIndex] = _data[i];
            }
        }
        else if (_media == 1)
        {
            for (int i = 0; i < _data.Length; i++)
            {
                questions[_col][_row].audio[i + _startIndex] = _data[i];
            }
        }
        else if (_media == 2)
        {
            for (int i = 0; i < _data.Length; i++)
            {
                questions[_col][_row].answerImage[i + _startIndex] = _data[i];
            }
        }
        else if (_media == 3)
        {
            for (int i = 0; i < _data.Length; i++)
            {
                questions[_col][_row].answerAudio[i + _startIndex] = _data[i];
            }
        }
        packets++;
    }

    [ClientRpc]
    void SendSecondReadyRequestRPC(int _packets)
    {
        // Clients may still be receiving chunks, so the reply is delayed in a coroutine instead of
        // being sent here.
        StartCoroutine(WaitForAllPackets(_packets));
    }
    
    /// <summary>
    /// Waits until this instance has counted at least as many chunks as the server reported, then
    /// sends the second ready.
    /// </summary>
    IEnumerator WaitForAllPackets(int _packets)
    {
        yield return new WaitWhile(() => _packets>packets);
        SendSecondReadyCMD();
    }

    [Command (requiresAuthority = false)]
    void SendSecondReadyCMD()
    {
        // ready was reset after the first round, so this again needs every player plus the host.
        // It is not reset afterwards.
        ready++;
        if (ready > playerNames.Count)
        {
            ReadyRPC();
        }
    }

    [ClientRpc]
    void ReadyRPC()
    {
        loadingScreen.SetActive(false);
    }
    
    #endregion

    #endregion

    #region Board

    #region Buzzer

    /// <summary>
    /// Sends this client's playerID; the server decides whether the buzz counts.
    /// </summary>
    public void Buzzer()
    {
        BuzzerCMD(playerID);
    }

    [Command (requiresAuthority = false)]
    void BuzzerCMD(int _playerID)
    {
        // buzzerFrei is cleared by the first accepted buzz, so later buzzes are dropped until
        // Incorrect or KeinAbzug reopens it; locked players are ignored throughout.
        if (!buzzerFrei || buzzerGesperrt[_playerID]) return;
        buzzerFrei = false;
        BuzzerRPC(_playerID);
        buzzered = _playerID;
        // This runs on the server, so the correct and incorrect buttons appear only on the host.
        decideCorrectness.SetActive(true);
    }

    [ClientRpc]
    void BuzzerRPC(int _playerID)
    {
        //color korrekt setzen
        for (int i = 0; i < playerNames.Count; i++)
        {
            // Every score row is greyed out, then the row of the player who buzzed is highlighted.
            playerItems[i].background.color = buzzerDeactive;
        }

        playerItems[_playerID].background.color = buzzerPressed;
        if (isServer) return;
        // Clients hide the question image and stop audio as soon as anyone buzzes.
        questionImage.gameObject.SetActive(false);
        audioSource.Stop();
        if (_playerID == playerID)
        {
            buzzer.color = buzzerPressed;
        }
        else
        {
            buzzer.color = buzzerDeactive;
        }
    }

    #endregion

    #region Question

    /// <summary>
    /// Host only: fills the host question panel and resets per-question state. Clients see nothing
    /// until ShowQuestionPanel is called.
    /// </summary>
    public void QuestionClick(int collum, int row)
    {
        if (!isServer) return;
        AllShowBtns.SetActive(false);
        closeQuestionBtn.SetActive(false);
        endQuestionBtn.SetActive(false);
        decideCorrectness.SetActive(false);
        showQuestionPanelBtn.SetActive(true);

        // A fresh lock array with every player unlocked, sized to the current player count.
        buzzerGesperrt = new bool[playerNames.Count];

        currCol = collum;
        currRow = row;

        Question temp = questions[collum][row];
        hostCategorieTxt.text = board.categorieNames[collum];
        hostWertTxt.text = questions[collum][row].wert.ToString();

        currLineup = -1;

        buzzerFrei = true;

        lineups = new List<TMP_Text>();

        for (int i = 0; i < hostLineupHolder.childCount; i++)
        {
            // Clears lineup entries left over from the previous question.
            Destroy(hostLineupHolder.GetChild(i).gameObject);
        }

        // Type 1 questions take typed answers instead of buzzes, so the buzzer stays closed.
        if (temp.type == 1)
        {
            buzzerFrei = false;
        }

        // Type 2 lists lineup entries. The host sees all of them in red, and each turns black once
        // ShowNextLineUp has shown it to players.
        if (temp.type == 2)
        {
            showNewLineupBtn.SetActive(true);
            for (int i = 0; i < temp.lineup.Length; i++)
            {
                var temp2 = Instantiate(lineupPrefab, hostLineupHolder).GetComponent<TMP_Text>();
                temp2.text = temp.lineup[i];
                temp2.color = Color.red;
                lineups.Add(temp2);
            }
        }
        else showNewLineupBtn.SetActive(false);

        hostFrageTxt.text = temp.question;
        hostFrageTxt.gameObject.SetActive(!string.IsNullOrEmpty(temp.question));

        if (temp.mediaSize[0] > 0)
        {
            showQuestionImageBtn.SetActive(true);
            questionTexture = new Texture2D(1, 1);
            questionTexture.LoadImage(temp.image);
            // The image is fitted to a width of 1000, and if that makes it taller than 250 it is
            // fitted to a height of 500 instead. 800x200 gives ratio 1.25 and 1000x250; 400x400
            // would be 1000 high, so it becomes 500x500.
            float ratio = 1000f / questionTexture.width;
            if (questionTexture.height * ratio <= 250)
            {
                hostQuestionImage.GetComponent<RectTransform>().sizeDelta =
                    new Vector2(1000F, questionTexture.height * ratio);
            }
            else
            {
                hostQuestionImage.GetComponent<RectTransform>().sizeDelta =
                    new Vector2(questionTexture.width * (500f / questionTexture.height), 500f);
            }

            hostQuestionImage.gameObject.SetActive(true);
            hostQuestionImage.texture = questionTexture;
        }
        else
        {
            showQuestionImageBtn.SetActive(false);
            hostQuestionImage.gameObject.SetActive(false);
        }

        if (temp.mediaSize[1] > 0)
        {
            playQuestionSoundBtns.SetActive(true);
            // Decoded for the host here, but PlayQuestionSoundRPC decodes the clip again when it
            // is played.
            questionAudio = WavUtility.ToAudioClip(temp.audio);
        }
        else playQuestionSoundBtns.SetActive(false);

        hostAntwortTXT.text = temp.answer;
        if (temp.mediaSize[2] > 0)
        {
            showAnswerImageBtn.SetActive(true);
            // Created only for questions that have an answer image, and its button is shown only
            // then; ShowAnswerImage reuses it.
            answerTexture = new Texture2D(1, 1);
            answerTexture.LoadImage(temp.answerImage);
        }
        else showAnswerImageBtn.SetActive(false);

        if (temp.mediaSize[3] > 0)
        {
            playAnswerSoundBtns.SetActive(true);
            answerAudio = WavUtility.ToAudioClip(temp.answerAudio);
        }
        else playAnswerSoundBtns.SetActive(false);

        hostBoardPanel.SetActive(false);
        hostQuestionPanel.SetActive(true);
    }

    public void ShowQuestionPanel()
    {
        showQuestionPanelBtn.SetActive(false);
        AllShowBtns.SetActive(true);
        endQuestionBtn.SetActive(true);

        // Passes the position because clients never ran QuestionClick.
        ShowQuestionPanelRPC(currCol, currRow);
    }

    [ClientRpc]
    void ShowQuestionPanelRPC(int _col,int _row)
    {
        // All instances light up the score rows for buzzer questions.
        if (questions[_col][_row].type != 1)
        {
            for (int i = 0; i < playerNames.Count; i++)
            {
                playerItems[i].background.color = buzzerActive;
            }
        }

        if (isServer) return;
        
        // Clients take the position from here, and the parameterless reveal RPCs that follow read
        // it.
        currCol = _col;
        currRow = _row;

        Question temp = questions[_col][_row];
        categorieTxt.text = board.categorieNames[_col];
        wertTxt.text = questions[_col][_row].wert.ToString();
        frageTxt.gameObject.SetActive(false);
        questionImage.gameObject.SetActive(false);
        antwortObj.SetActive(false);

        for (int i = 0; i < lineupHolder.childCount; i++)
        {
            Destroy(lineupHolder.GetChild(i).gameObject);
        }

        // Type 1 shows an empty text field in place of the buzzer.
        if (temp.type == 1)
        {
            buzzer.gameObject.SetActive(false);
            inputField.gameObject.SetActive(true);
            inputField.text = "";
        }
        else
        {
            buzzer.gameObject.SetActive(true);
            inputField.gameObject.SetActive(false);
            buzzer.color = buzzerActive;
        }
        
        boardPanel.SetActive(false);
        questionPanel.SetActive(true);
    }

    public void CloseQuestion()
    {
        // Greys out the finished question on the host board and enables the manual give-points
        // buttons for every player.
        boardButtonScripts[currCol][currRow].background.color = questionInactiveColor;

        for (int i = 0; i < playerNames.Count; i++)
        {
            playerItems[i].givePointsBtn.SetActive(true);
        }

        hostQuestionPanel.SetActive(false);
        hostBoardPanel.SetActive(true);

        CloseQuestionRPC();
    }

    [ClientRpc]
    void CloseQuestionRPC()
    {
        // Runs on every instance against its own button grid, host included.
        boardButtonScripts[currCol][currRow].background.color = questionInactiveColor;

        questionPanel.SetActive(false);
        boardPanel.SetActive(true);
    }

    public void ShowQuestionTxt()
    {
        ShowQuestionTxtRPC();
    }
    
    [ClientRpc]
    void ShowQuestionTxtRPC()
    {
        if (isServer) return;
        frageTxt.gameObject.SetActive(true);
        // Reads the question text from this client's copy, at the position set in
        // ShowQuestionPanelRPC.
        frageTxt.text = questions[currCol][currRow].question;
    }
    
    public void ShowQuestionImage()
    {
        ShowQuestionImageRPC();
    }

    [ClientRpc]
    void ShowQuestionImageRPC()
    {
        if (isServer) return;
        questionImage.gameObject.SetActive(true);
        // Clients create the texture on first use; LoadImage replaces its contents with the image.
        if (questionTexture == null) questionTexture = new Texture2D(1, 1);
        questionTexture.LoadImage(questions[currCol][currRow].image);
        questionImage.texture = questionTexture;
        // Same sizing rule as the host preview in QuestionClick.
        float ratio = 1000f / questionTexture.width;
        if (questionTexture.height * ratio <= 250)
        {
            questionImage.GetComponent<RectTransform>().sizeDelta =
                new Vector2(1000F, questionTexture.height * ratio);
        }
        else
        {
            questionImage.GetComponent<RectTransform>().sizeDelta =
                new Vector2(questionTexture.width *(500f/questionTexture.height), 500f);
        }
    }
    
    public void PlayQuestionSound(float _length)
    {
        PlayQuestionSoundRPC(_length);
    }
    
    public void PlayCutomQuestionSound()
    {
        // float.Parse throws if the field text is not a number in the current culture, and then no
        // RPC is sent.
        PlayQuestionSoundRPC(float.Parse(customQuestionAudio.text));
    }
    
    [ClientRpc]
    void PlayQuestionSoundRPC(float _length)
    {
        // Every instance, the host included, decodes the clip from the stored bytes. A length
        // under 1 plays the whole clip; otherwise the clip is stopped after that many seconds.
        questionAudio = WavUtility.ToAudioClip(questions[currCol][currRow].audio);
        if (_length < 1f)
        {
            audioSource.PlayOneShot(questionAudio);
        }
        else
        {
            StartCoroutine(PlayAudioFor(true, _length));
        }
    }

    public void ShowNextLineUp()
    {
        // The index keeps rising past the last entry, but nothing more is shown.
        currLineup += 1;
        if (currLineup < questions[currCol][currRow].lineup.Length)
        {
            lineups[currLineup].color = Color.black;
            ShowNextLineUpRPC(currLineup);
        }
    }

    [ClientRpc]
    void ShowNextLineUpRPC(int _currLineup)
    {
        var temp = Instantiate(lineupPrefab, lineupHolder).GetComponent<TMP_Text>();
        // Uses the currCol and currRow that clients received in ShowQuestionPanelRPC.
        temp.text = questions[currCol][currRow].lineup[_currLineup];
    }
    
    public void ShowAnswerTxt()
    {
        ShowAnswerTxtRPC();
    }

    [ClientRpc]
    void ShowAnswerTxtRPC()
    {
        if (isServer) return;
        antwortObj.SetActive(true);
        antwortTXT.text = questions[currCol][currRow].answer;
    }

    public void ShowAnswerImage()
    {
        // The host shows the answer image in the slot used for the question image, sized by the
        // same rule.
        hostQuestionImage.gameObject.SetActive(true);
        answerTexture.LoadImage(questions[currCol][currRow].answerImage);
        hostQuestionImage.texture = answerTexture;
        float ratio = 1000f / answerTexture.width;
        if (answerTexture.height * ratio <= 250)
        {
            hostQuestionImage.GetComponent<RectTransform>().sizeDelta =
                new Vector2(1000F, answerTexture.height * ratio);
        }
        else
        {
            hostQuestionImage.GetComponent<RectTransform>().sizeDelta =
                new Vector2(answerTexture.width * (500f / answerTexture.height), 500f);
        }
        ShowAnswerImageRPC();
    }

    [ClientRpc]
    void ShowAnswerImageRPC()
    {
        if (isServer) return;
        questionImage.gameObject.SetActive(true);
        if (answerTexture == null) answerTexture = new Texture2D(1, 1);
        answerTexture.LoadImage(questions[currCol][currRow].answerImage);
        questionImage.texture = answerTexture;
        float ratio = 1000f / answerTexture.width;
        if (answerTexture.height * ratio <= 250)
        {
            questionImage.GetComponent<RectTransform>().sizeDelta =
                new Vector2(1000F, answerTexture.height * ratio);
        }
        else
        {
            questionImage.GetComponent<RectTransform>().sizeDelta =
                new Vector2(answerTexture.width * (500f / answerTexture.height), 500f);
        }
    }

    public void PlayAnswerSound(float _length)
    {
        PlayAnswerSoundRPC(_length);
    }
    
    public void PlayCutomAnswerSound()
    {
        PlayAnswerSoundRPC(float.Parse(customAnswerAudio.text));
    }
    
    [ClientRpc]
    void PlayAnswerSoundRPC(float _length)
    {
        // Decoded on every instance from the stored bytes; the length rule is the same as for the
        // question sound.
        answerAudio = WavUtility.ToAudioClip(questions[currCol][currRow].answerAudio);
        if (_length < 1f)
        {
            audioSource.PlayOneShot(answerAudio);
        }
        else
        {
            StartCoroutine(PlayAudioFor(false, _length));
        }
    }

    public void HideQuestionTxt()
    {
        HideQuestionTxtRPC();
    }
    
    [ClientRpc]
    void HideQuestionTxtRPC()
    {
        if (isServer) return;
        frageTxt.gameObject.SetActive(false);
    }
    
    public void HideImage()
    {
        HideImageRPC();
    }
    
    [ClientRpc]
    public void HideImageRPC()
    {
        if (isServer) return;
        questionImage.gameObject.SetActive(false);
    }
    
    public void StopAudio()
    {
        StopAudioRPC();
    }

    [ClientRpc]
    void StopAudioRPC()
    {
        audioSource.Stop();
    }

    /// <summary>
    /// Stop cuts off everything on audioSource, including other one-shots started in the meantime.
    /// </summary>
    IEnumerator PlayAudioFor(bool _question, float _length)
    {
        if (_question)
            audioSource.PlayOneShot(questionAudio);
        else
            audioSource.PlayOneShot(answerAudio);
        yield return new WaitForSeconds(_length);
        audioSource.Stop();
    }

    #endregion

    #region AnswerUI

    public void LockBuzzer(int _playerID)
    {
        // Toggles the lock, so a second call on the same player unlocks them.
        buzzerGesperrt[_playerID] = !buzzerGesperrt[_playerID];
        LockBuzzerRPC(_playerID, buzzerGesperrt[_playerID]);
    }

    [ClientRpc]
    void LockBuzzerRPC(int _playerID, bool _locked)
    {
        // A row shows as active only while the buzzer is open and this player is not locked.
        if (buzzerFrei && !_locked)
            playerItems[_playerID].background.color = buzzerActive;
        else
            playerItems[_playerID].background.color = buzzerDeactive;
        
        // Only the affected player's own client recolours its buzzer.
        if (playerID != _playerID || isServer) return;

        if (buzzerFrei && !_locked)
            buzzer.color = buzzerActive;
        else
            buzzer.color = buzzerDeactive;
    }
    
    public void EndQuestion()
    {
        // Closes buzzing for this question.
        buzzerFrei = false;
        endQuestionBtn.SetActive(false);
        closeQuestionBtn.SetActive(true);
        // Typed-answer questions had no judged buzz, so the host gets a give-points button for
        // every player now.
        if (questions[currCol][currRow].type == 1)
        {
            for (int i = 0; i < playerNames.Count; i++)
            {
                playerItems[i].givePointsBtn.SetActive(true);
            }
        }
        EndQuestionRPC();
    }

    [ClientRpc]
    void EndQuestionRPC()
    {
        for (int i = 0; i < playerNames.Count; i++)
        {
            playerItems[i].background.color = buzzerDeactive;
        }
        if (isServer) return;
        buzzer.color = buzzerDeactive;
    }

    public void GivePoints(int _playerId)
    {
        // Adds the question's value to the player's current score and broadcasts the new total.
        PunkteChangedRPC(_playerId, playerPunkte[_playerId] + questions[currCol][currRow].wert);
    }

    public void Correct()
    {
        decideCorrectness.SetActive(false);
        // Scores the accepted buzzer and reveals the answer text to clients.
        PunkteChangedRPC(buzzered,playerPunkte[buzzered]+questions[currCol][currRow].wert);
        ShowAnswerTxtRPC();
        CorrectRPC();
    }

    [ClientRpc]
    void CorrectRPC()
    {
        for (int i = 0; i < playerNames.Count; i++)
        {
            playerItems[i].background.color = buzzerDeactive;
        }
        if (isServer) return;
        buzzer.color = buzzerDeactive;
    }

    public void Incorrect()
    {
        decideCorrectness.SetActive(false);
        buzzerGesperrt[buzzered] = true;
        // The penalty is the value times strafeMultiplier cast to int, which drops the fraction:
        // 150 with 0.25 gives 37.5, so 37 is subtracted.
        PunkteChanged(buzzered,playerPunkte[buzzered]-(int)(questions[currCol][currRow].wert*board.strafeMultiplier));
        // Reopens buzzing for everyone who is not locked, and the player who answered wrong is now
        // locked.
        buzzerFrei = true;
        // Sends the whole lock array so every view agrees on who may still buzz.
        IncorrectRPC(buzzerGesperrt);
    }

    [ClientRpc]
    void IncorrectRPC(bool[] _buzzerGesperrt)
    {
        for (int i = 0; i < playerNames.Count; i++)
        {
            if(_buzzerGesperrt[i])
                playerItems[i].background.color = buzzerDeactive;
            else
                playerItems[i].background.color = buzzerActive;
        }
        if (isServer) return;
        if(_buzzerGesperrt[playerID])
            buzzer.color = buzzerDeactive;
        else
            buzzer.color = buzzerActive;
    }

    /// <summary>
    /// Reopens buzzing with no penalty and without locking the player who just answered.
    /// </summary>
    public void KeinAbzug()
    {
        decideCorrectness.SetActive(false);
        buzzerFrei = true;
        KeinAbzugRPC(buzzerGesperrt);
    }

    [ClientRpc]
    void KeinAbzugRPC(bool[] _buzzerGesperrt)
    {
        for (int i = 0; i < playerNames.Count; i++)
        {
            if(_buzzerGesperrt[i])
                playerItems[i].background.color = buzzerDeactive;
            else
                playerItems[i].background.color = buzzerActive;
        }
        if (isServer) return;
        if(_buzzerGesperrt[playerID])
            buzzer.color = buzzerDeactive;
        else
            buzzer.color = buzzerActive;
    }
    
    /// <summary>
    /// Runs on the server and broadcasts the new total to every instance.
    /// </summary>
    public void PunkteChanged(int _playerIndex, int _punkte)
    {
        PunkteChangedRPC(_playerIndex,_punkte);
    }
    
    /// <summary>
    /// Runs on every instance, so each keeps its own playerPunkte in step. The host shows the score
    /// in an editable field and clients show it as text.
    /// </summary>
    [ClientRpc]
    public void PunkteChangedRPC(int _playerIndex, int _punkte)
    {
        playerPunkte[_playerIndex] = _punkte;
        if (isServer)
        {
            playerItems[_playerIndex].punkteInput.text = _punkte.ToString();
        }
        else
        {
            playerItems[_playerIndex].punkte.text = _punkte.ToString();
        }
    }

    #endregion

    #endregion
    
    public void CategorieClick(int collum)
    {
        
    }

}
