/*
 * Runs one quiz question from the host's pick to its close over Mirror, where the host is the
 * server and also executes its own ClientRpcs. The host loads the question from BoardSaver and
 * fills its panel, then sends it to clients either whole or, above 200000 bytes of media, in
 * chunks that each wait for every client's acknowledgement. Clients build their panel, decode
 * media and report ready, which unlocks the host's reveal, timer and judging controls. Buzzes,
 * guesses and map clicks arrive as commands; the server scores them and echoes results through
 * ClientRpcs that mostly skip UI work on the host via isServer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Host-side and client-side UI references sit side by side in this one component; a method picks
/// its set either by isServer or by which side calls it.
/// </summary>
public class QuestionHandler : NetworkBehaviour
{
    /// <summary>
    /// Shared reference assigned in Awake; only the first instance to wake sets it.
    /// </summary>
    public static QuestionHandler Instance;

    [Header("Managers")]
    [SerializeField] private GameHandler gameHandler;

    [SerializeField] private PlayerHandler playerHandler;

    [SerializeField] private BoardHandler boardHandler;

    [SerializeField] private AudioHandler audioHandler;

    [Header("Both")]
    [Header("Prefabs")]
    [SerializeField] private GameObject lineupPrefab;
    [SerializeField] private GameObject markerPrefab;

    [Header("Host")]
    [Header("Groups")]
    [SerializeField] private GameObject allShowBtns;
    [SerializeField] private GameObject correctnessDeciderPanel;

    [Header("Question State Btns")]
    [SerializeField] private GameObject showQuestionBtn;

    [SerializeField] private GameObject endQuestionBtn;
    [SerializeField] private GameObject closeQuestionBtn;

    [Header("Show Btns")]
    [SerializeField] private GameObject showQuestionTextBtn;

    [SerializeField] private GameObject showAnswerTextBtn;
    [SerializeField] private GameObject showQuestionImageBtn;
    [SerializeField] private GameObject showAnswerImageBtn;
    [SerializeField] private GameObject hideImageBtn;
    [SerializeField] private GameObject showNextLineupBtn;
    [SerializeField] private GameObject showCoordsBtn;

    [Header("Audio Btns")]
    [SerializeField] private GameObject questionAudioBtn;
    
    [SerializeField] private GameObject answerAudioBtn;
    [SerializeField] private GameObject stopAudioBtn;
    /// <summary>
    /// Read by PlayQuestionSound and PlayAnswerSound when they are passed -1 as the length.
    /// </summary>
    [SerializeField] private TMP_InputField customQuestionAudioInput;
    [SerializeField] private TMP_InputField customAnswerAudioInput;

    [Header("Question State")]
    [SerializeField] private Image host_QuestionBackground;

    [SerializeField] private TMP_Text host_CategorieText;
    [SerializeField] private TMP_Text host_WertText;
    [SerializeField] private TMP_Text host_QuestionText;
    [SerializeField] private TMP_Text host_AnswerText;
    [SerializeField] private GameObject host_AnswerObj;
    [SerializeField] private RectTransform host_ImageContainer;
    [SerializeField] private RectTransform host_ImageBackground;
    [SerializeField] private RawImage host_Image;
    [SerializeField] private Transform host_LineupHolder;
    [SerializeField] private Transform host_MarkerHolder;
    [SerializeField] private GameObject host_Marker;
    
    [Header("Timer")]
    [SerializeField] private TMP_InputField customTimerInput;
    [SerializeField] private Slider host_TimerSlider;
    [SerializeField] private TMP_Text host_TimerText;

    [Header("Client")]
    [Header("Question State")]
    [SerializeField] private Image client_QuestionBackground;

    [SerializeField] private TMP_Text client_CategorieText;
    [SerializeField] private TMP_Text client_WertText;
    [SerializeField] private TMP_Text client_QuestionTxt;
    [SerializeField] private TMP_Text client_AnswerTxt;
    [SerializeField] private GameObject client_AnswerObj;
    [SerializeField] private RectTransform client_ImageContainer;
    [SerializeField] private RawImage client_Image;
    [SerializeField] private Transform client_LineupHolder;
    [SerializeField] private Transform client_MarkerHolder;
    [SerializeField] private GameObject client_Marker;

    [Header("Input")]
    [SerializeField] private Image buzzerImg;
    [SerializeField] private TMP_InputField guessInput;

    [Header("Timer")]
    [SerializeField] private Slider client_TimerSlider;
    [SerializeField] private TMP_Text client_TimerText;

    // Antwort
    private int curCol, curRow;
    /// <summary>
    /// The open question and its board position; the host sets them in OpenQuestionPanel and
    /// clients take them from the RPC arguments.
    /// </summary>
    private Question curQuestion;

    /// <summary>
    /// True on a client only while a map question is open and not yet ended; PressImage ignores
    /// clicks otherwise.
    /// </summary>
    private bool isMapQuestion;
    
    private List<TMP_Text> lineups;
    /// <summary>
    /// Index of the last lineup entry revealed; -1 means none yet, so the first ShowNextLineUp
    /// reveals entry 0.
    /// </summary>
    private int curLineup;

    /// <summary>
    /// One marker per entry from playerHandler.GetAnzahlItems(), indexed the same way as coordsX
    /// and coordsY.
    /// </summary>
    private List<GameObject> mapMarker;
    /// <summary>
    /// Server-side last click per item, in local coordinates of the client image, read back by
    /// RevealPlayerAnswer.
    /// </summary>
    private float[] coordsX;
    private float[] coordsY;

    private Texture2D questionTexture;
    private Texture2D answerTexture;
    private AudioClip questionAudio;
    private AudioClip answerAudio;

    /// <summary>
    /// Counts SendReady commands; it goes back to zero when it reaches the player count and when a
    /// question is shown.
    /// </summary>
    private int ready;
    
    // Buzzer
    private bool buzzerOffen;
    /// <summary>
    /// Per-player lock flags indexed by player id, recreated with gameHandler.GetPlayerAnzahl()
    /// entries for each question.
    /// </summary>
    private bool[] buzzerGesperrt;
    /// <summary>
    /// Id of the player who buzzed last; Correct and Incorrect score or lock this player.
    /// </summary>
    private int buzzered;

    // Timer
    private Coroutine curTimer;
    /// <summary>
    /// When false, a timer reaching zero only hides its slider; when true, TimerOver also judges or
    /// ends the question.
    /// </summary>
    private bool timerForce;

    // Question Send
    private int received;
    /// <summary>
    /// Media slot being transferred: 0 question image, 1 question audio, 2 answer image, 3 answer
    /// audio; a value above 3 ends the transfer. The server and each client keep their own copy and
    /// advance it in step.
    /// </summary>
    private int curMedia;
    /// <summary>
    /// Tells SendNextCMD to load the bytes of the slot in curMedia before slicing.
    /// </summary>
    private bool newMedia;
    /// <summary>
    /// On the server, the bytes of the current slot still to send; on a client, the bytes received
    /// so far for it.
    /// </summary>
    private byte[] curBytes;
    /// <summary>
    /// Bytes sent so far against the total of all four slots, used for the loading bar percentage.
    /// </summary>
    private long allReadyMedia;
    private long allMedia;
    
    private void Awake()
    {
        // A second component does not replace Instance, so the first one to wake stays the shared
        // reference.
        if (Instance == null)
        {
          Instance = this;
        }
    }
    
    /// <summary>
    /// Host entry point for a board cell: it resets the host UI and per-question state, loads the
    /// saved question and builds the host panel; clients see nothing until ShowQuestionPanel.
    /// </summary>
    public void OpenQuestionPanel(int collum, int row)
    {
        // UI
        allShowBtns.SetActive(false);
        endQuestionBtn.SetActive(false);
        correctnessDeciderPanel.SetActive(false);
        host_TimerSlider.gameObject.SetActive(false);

        // Only Show and Close are offered until every client has loaded the question.
        closeQuestionBtn.SetActive(true);
        showQuestionBtn.SetActive(true);
        
        // Get Question
        curCol = collum;
        curRow = row;
        
        curLineup = -1;
        lineups = new List<TMP_Text>();
        // Destroy takes effect at the end of the frame, so childCount stays the same during the
        // loop and each old child is reached by its index.
        for (int i = 0; i < host_LineupHolder.childCount; i++)
        {
            Destroy(host_LineupHolder.GetChild(i).gameObject);
        }
        
        mapMarker = new List<GameObject>();
        for (int i = 0; i < host_MarkerHolder.childCount; i++)
        {
            Destroy(host_MarkerHolder.GetChild(i).gameObject);
        }
        
        // Buzzer
        buzzerOffen = true;
        buzzerGesperrt = new bool[gameHandler.GetPlayerAnzahl()];

        // The key is built from column and row, for example column 2 and row 3 give "Q-2-3".
        curQuestion = BoardSaver.LoadQuestion($"Q-{curCol}-{curRow}");

        SetUpQuestion();
    }

    /// <summary>
    /// Fills the host panel from curQuestion and enables a reveal button only for the parts this
    /// question actually has.
    /// </summary>
    public void SetUpQuestion()
    {
        playerHandler.ResetForNewQuestion(curQuestion.type);
        
        // Category & Value
        host_QuestionBackground.color = curQuestion.gold ? gameHandler.GetBonusQuestionColor() : gameHandler.GetQuestionColor();
        host_CategorieText.text = gameHandler.GetCategorieName(curCol);
        host_WertText.text = curQuestion.wert.ToString();

        // Text
        if (string.IsNullOrEmpty(curQuestion.question))
        {
            host_QuestionText.gameObject.SetActive(false);
            showQuestionTextBtn.SetActive(false);
        }
        else
        {
            host_QuestionText.text = curQuestion.question;
            // Red marks text clients have not seen yet; ShowQuestionTxt turns it black.
            host_QuestionText.color = Color.red;
            host_QuestionText.gameObject.SetActive(true);
            showQuestionTextBtn.SetActive(true);
        }

        if (string.IsNullOrEmpty(curQuestion.answer))
        {
            host_AnswerObj.SetActive(false);
            showAnswerTextBtn.SetActive(false);
        }
        else
        {
            host_AnswerText.text = curQuestion.answer;
            host_AnswerText.color = Color.red;
            host_AnswerObj.SetActive(true);
            showAnswerTextBtn.SetActive(true);
        }

        // Media
        hideImageBtn.SetActive(false);
        stopAudioBtn.SetActive(false);
        // mediaSize holds a byte count per slot: 0 question image, 1 question audio, 2 answer
        // image, 3 answer audio; zero means the slot is empty.
        if (curQuestion.mediaSize[0] > 0)
        {
            // The 1x1 texture is a placeholder that LoadImage resizes to the decoded image;
            // passing true shows the host frame around it.
            questionTexture = new Texture2D(1, 1);
            questionTexture.LoadImage(curQuestion.image);
            DisplayImage(questionTexture, true);
            showQuestionImageBtn.SetActive(true);
        }
        else
        {
            showQuestionImageBtn.SetActive(false);
            host_ImageContainer.gameObject.SetActive(false);
        }

        if (curQuestion.mediaSize[1] > 0)
        {
            questionAudioBtn.SetActive(true);
            // stopAudioBtn stays on if either audio slot is filled, since it is switched off only
            // once, before both checks.
            stopAudioBtn.SetActive(true);
        }
        else
        {
            questionAudioBtn.SetActive(false);
        }

        // Answer Image
        if (curQuestion.mediaSize[2] > 0)
        {
            showAnswerImageBtn.SetActive(true);
            answerTexture = new Texture2D(1, 1);
            answerTexture.LoadImage(curQuestion.answerImage);
        }
        else
        {
            showAnswerImageBtn.SetActive(false);
        }

        // Answer Audio
        if (curQuestion.mediaSize[3] > 0)
        {
            answerAudioBtn.SetActive(true);
            stopAudioBtn.SetActive(true);
        }
        else
        {
            answerAudioBtn.SetActive(false);
        }

        // Runs asynchronously, so questionAudio and answerAudio may still be unset when this
        // method returns.
        StartCoroutine(LoadAudios());
        
        // Lineup
        if (curQuestion.type == QuestionType.Lineup)
        {
            showNextLineupBtn.SetActive(true);
            host_LineupHolder.gameObject.SetActive(true);
            for (int i = 0; i < curQuestion.lineup.Length; i++)
            {
                TMP_Text curTxt = Instantiate(lineupPrefab, host_LineupHolder).GetComponent<TMP_Text>();
                curTxt.text = curQuestion.lineup[i];
                curTxt.color = Color.red;
                lineups.Add(curTxt);
            }
        }
        else
        {
            showNextLineupBtn.SetActive(false);
            host_LineupHolder.gameObject.SetActive(false);
        }
        
        // Map-Questions
        if (curQuestion.type == QuestionType.Map)
        {
            showCoordsBtn.SetActive(true);
            // Arrays are sized by playerHandler.GetAnzahlItems(); PressedImageCMD indexes them by
            // player id, or by player id halved in team mode.
            coordsX = new float[playerHandler.GetAnzahlItems()];
            coordsY = new float[playerHandler.GetAnzahlItems()];
            
            for (int i = 0; i < playerHandler.GetAnzahlItems(); i++)
            {
                GameObject marker = Instantiate(markerPrefab, host_MarkerHolder);
                marker.GetComponent<Image>().color = gameHandler.GetTeamColor(i);
                mapMarker.Add(marker);
                coordsX[i] = 0;
                coordsY[i] = 0;
            }

            host_Marker.SetActive(true);
            
            // Converts the answer position from texture pixels to local container coordinates,
            // with rect.x and rect.y as the container's left and bottom edges relative to its
            // pivot. Example: texture 2000 wide, container 1000 wide with rect.x -500 and
            // coords[0] 400 give 400 * 1000 / 2000 - 500 = -300. This needs questionTexture, which
            // is loaded above only when the question has an image.
            float markerX = curQuestion.coords[0] * host_ImageContainer.rect.width / questionTexture.width + host_ImageContainer.rect.x;
            float markerY = curQuestion.coords[1] * host_ImageContainer.rect.height / questionTexture.height + host_ImageContainer.rect.y;
            
            host_Marker.transform.localPosition = new Vector3(markerX, markerY);
        }
        else
        {
            showCoordsBtn.SetActive(false);
            host_Marker.SetActive(false);
        }

        gameHandler.SwitchQuestionPanel(true);
    }

    /// <summary>
    /// Host action that sends the open question to clients and shows the loading overlay until all
    /// of them report ready through SendReady.
    /// </summary>
    public void ShowQuestionPanel()
    {
        showQuestionBtn.SetActive(false);
        ready = 0;
        gameHandler.LoadRpc(true);
        gameHandler.ShowLoading(true);

        // Up to 200000 bytes of media go in one RPC; above that the media is streamed slot by
        // slot.
        if (CheckForLargeData())
        {
            Question _question = new Question(curQuestion);
            received = 0;
            // Both counters must start fresh so the first round of acknowledgements loads slot 0
            // and is counted from zero.
            newMedia = true;
            allReadyMedia = 0;
            StartSendQuestionRpc(curCol, curRow, _question);
        }
        else
        {
            // Open Question
            SendQuestionWholeRPC(curCol, curRow, curQuestion);
        }
    }

    /// <summary>
    /// Sums all four media sizes, keeps the total in allMedia for the progress percentage, and
    /// reports whether it exceeds 200000 bytes; exactly 200000 still goes in one RPC.
    /// </summary>
    public bool CheckForLargeData()
    {
        long size = 0;
        for (int i = 0; i < 4; i++)
        {
            size += curQuestion.mediaSize[i];
        }

        allMedia = size;
        return size > 200000;
    }

    /// <summary>
    /// Runs on the host too, so the reset of curMedia and curBytes before the isServer return also
    /// restarts the server's own transfer state. Each client then stores the question and sends its
    /// first acknowledgement, which starts the chunk loop.
    /// </summary>
    [ClientRpc]
    private void StartSendQuestionRpc(int _col, int _row, Question _question)
    {
        curMedia = 0;
        curBytes = new byte[0];
        gameHandler.ShowLoadingBar(true);
        if (isServer)
        {
            return;
        }
        
        curRow = _row;
        curCol = _col;
        curQuestion = _question;

        SendNextCMD();
    }
    
    /// <summary>
    /// Server side of the chunk loop. It proceeds only when the acknowledgements reach
    /// gameHandler.GetPlayerAnzahl(), so every client has the previous chunk before the next is
    /// sent.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void SendNextCMD()
    {
        received++;
        if (received < gameHandler.GetPlayerAnzahl())
        {
            return;
        }
        
        received = 0;

        // All four slots are done, so every machine builds its question panel.
        if (curMedia > 3)
        {
            SendOverRpc();
            return;
        }
        
        // An empty slot yields an empty array, which is sent as a short chunk and only moves both
        // sides on to the next slot.
        if (newMedia)
        {
            curBytes = new byte[0];
            if (curMedia == 0 && curQuestion.mediaSize[0] > 0)
            {
                curBytes = (byte[]) curQuestion.image.Clone();
            } else if (curMedia == 1 && curQuestion.mediaSize[1] > 0)
            {
                curBytes = (byte[]) curQuestion.audio.Clone();
            } else if (curMedia == 2 && curQuestion.mediaSize[2] > 0)
            {
                curBytes = (byte[]) curQuestion.answerImage.Clone();
            } else if (curMedia == 3 && curQuestion.mediaSize[3] > 0)
            {
                curBytes = (byte[]) curQuestion.answerAudio.Clone();
            }

            newMedia = false;
        }

        byte[] sendBytes = null;
        // A chunk of exactly 200000 bytes means more may follow; anything shorter, empty included,
        // ends the slot. Example: 450000 bytes go out as 200000, 200000 and 50000, while exactly
        // 400000 go out as 200000, 200000 and an empty array.
        if (curBytes.Length >= 200000)
        {
            sendBytes = curBytes.Take(200000).ToArray();
            curBytes = curBytes.Skip(200000).ToArray();
            allReadyMedia += 200000;
        }
        else
        {
            sendBytes = curBytes;
            curMedia++;
            newMedia = true;
            allReadyMedia += curBytes.Length;
        }

        // The float cast avoids integer division, so 400000 of 500000 bytes gives 80; allMedia is
        // above 200000 on this path and never zero.
        int percent = (int) (((float) allReadyMedia / allMedia) * 100);
        SendNextRpc(sendBytes, percent);
    }
    
    /// <summary>
    /// Every machine updates the loading bar. Clients append the chunk and, when it is shorter than
    /// 200000 bytes, store the collected bytes in the slot named by their own curMedia, then
    /// acknowledge so the server can send the next chunk.
    /// </summary>
    [ClientRpc]
    private void SendNextRpc(byte[] _bytes, int _percent)
    {
        gameHandler.SetLoadingBar(_percent);
        if (isServer)
        {
            return;
        }
        
        curBytes = curBytes.Concat(_bytes).ToArray();
        if (_bytes.Length < 200000)
        {
            if (curMedia == 0)
            {
                curQuestion.image = (byte[]) curBytes.Clone();
            } else if (curMedia == 1)
            {
                curQuestion.audio = (byte[]) curBytes.Clone();
            } else if (curMedia == 2)
            {
                curQuestion.answerImage = (byte[]) curBytes.Clone();
            } else if (curMedia == 3)
            {
                curQuestion.answerAudio = (byte[]) curBytes.Clone();
            }

            // Cleared so the next slot starts from an empty buffer.
            curBytes = new byte[0];
            curMedia++;
        }

        SendNextCMD();
    }

    [ClientRpc]
    private void SendOverRpc()
    {
        // Sent once after the last slot, so every machine, the host included, runs
        // ShowQuestionPanelClient.
        gameHandler.ShowLoadingBar(false);
        ShowQuestionPanelClient();
    }
    
    [ClientRpc]
    private void SendQuestionWholeRPC(int _col, int _row, Question _question)
    {
        curRow = _row;
        curCol = _col;
        curQuestion = _question;
        
        ShowQuestionPanelClient();
    }

    /// <summary>
    /// On every machine it marks the question active in the player list and on the board. Clients
    /// then rebuild the panel with everything hidden, pick the input for the question type, decode
    /// media and report ready. The host stops after the first two calls and never sends SendReady.
    /// </summary>
    private void ShowQuestionPanelClient()
    {
        playerHandler.QuestionActive(curQuestion.type); 
        boardHandler.QuestionOpened(curCol, curRow);
        if (isServer)
        {
            return;
        }
        
        playerHandler.ResetForNewQuestion(curQuestion.type);

        // Disable
        client_QuestionTxt.gameObject.SetActive(false);
        client_Image.gameObject.SetActive(false);
        client_AnswerObj.SetActive(false);
        client_Marker.SetActive(false);

        // Category & Value
        client_QuestionBackground.color = curQuestion.gold ? gameHandler.GetBonusQuestionColor() : gameHandler.GetQuestionColor();
        client_CategorieText.text = gameHandler.GetCategorieName(curCol);
        client_WertText.text = curQuestion.wert.ToString();

        // Create
        lineups = new List<TMP_Text>();
        // Same deferred Destroy loop as on the host, clearing entries left from the previous
        // question.
        for (int i = 0; i < client_LineupHolder.childCount; i++)
        {
            Destroy(client_LineupHolder.GetChild(i).gameObject);
        }
        mapMarker = new List<GameObject>();
        for (int i = 0; i < client_MarkerHolder.childCount; i++)
        {
            Destroy(client_MarkerHolder.GetChild(i).gameObject);
        }
        
        buzzerImg.gameObject.SetActive(false);
        guessInput.gameObject.SetActive(false);
        
        isMapQuestion = false;
        
        // Guess questions get the text field, map questions take marker clicks, and every other
        // type gets the buzzer.
        if (curQuestion.type == QuestionType.Guess)
        {
            guessInput.gameObject.SetActive(true);
            guessInput.text = "";
        } else if (curQuestion.type == QuestionType.Map)
        {
            isMapQuestion = true;
            for (int i = 0; i < playerHandler.GetAnzahlItems(); i++)
            {
                GameObject marker = Instantiate(markerPrefab, client_MarkerHolder);
                marker.GetComponent<Image>().color = gameHandler.GetTeamColor(i);
                mapMarker.Add(marker);
                // Each client shows only the marker whose index equals its own team id;
                // RevealMapAnswerRPC makes the others visible later.
                mapMarker[i].SetActive(gameHandler.GetMyTeamId() == i);
            }
        }
        else
        {
            buzzerImg.gameObject.SetActive(true);
            buzzerImg.color = gameHandler.GetBuzzerReadyColor();
        }

        if (curQuestion.mediaSize[0] > 0)
        {
            questionTexture = new Texture2D(1, 1);
            questionTexture.LoadImage(curQuestion.image);
        }

        if (curQuestion.mediaSize[2] > 0)
        {
            answerTexture = new Texture2D(1, 1);
            answerTexture.LoadImage(curQuestion.answerImage);
        }
        
        // The coroutine is not awaited, so audio decoding may still be running when SendReady goes
        // out.
        StartCoroutine(LoadAudios());
        
        client_LineupHolder.gameObject.SetActive(curQuestion.type == QuestionType.Lineup);

        gameHandler.SwitchQuestionPanel(true);
        SendReady();
    }

    /// <summary>
    /// Builds AudioClips for the question and answer audio slots, one after the other. A null
    /// newAudio becomes two false flags, which selects WavUtility with type "wav"; a true flag
    /// routes the bytes through audioHandler.ToAudioClip and waits for audioHandler.tempAvailable
    /// before taking the clip.
    /// </summary>
    IEnumerator LoadAudios()
    {
        if (curQuestion.newAudio == null)
        {
            curQuestion.newAudio = new bool[2];
        }
        if (curQuestion.mediaSize[1] > 0)
        {
            if (curQuestion.newAudio[0])
            {
                StartCoroutine(audioHandler.ToAudioClip(curQuestion.audio));
                // Both slots read the same audioHandler result, so the answer clip is started only
                // after the question clip has been taken.
                yield return new WaitUntil(() => audioHandler.tempAvailable);
                questionAudio = audioHandler.GetAudioClip();
            }
            else
            {
                questionAudio = WavUtility.ToAudioClip(curQuestion.audio, type:"wav");
            }
        }

        if (curQuestion.mediaSize[3] > 0)
        {
            if (curQuestion.newAudio[1])
            {
                StartCoroutine(audioHandler.ToAudioClip(curQuestion.answerAudio));
                yield return new WaitUntil(() => audioHandler.tempAvailable);
                answerAudio = audioHandler.GetAudioClip();
            }
            else
            {
                answerAudio = WavUtility.ToAudioClip(curQuestion.answerAudio, type:"wav");
            }
        }
    }

    /// <summary>
    /// Counts client reports; when the count reaches gameHandler.GetPlayerAnzahl() it resets and
    /// unlocks the host controls.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void SendReady()
    {
        ready++;
        if (ready >= gameHandler.GetPlayerAnzahl())
        {
            ready = 0;
            AllPlayersLoaded();
        }
    }
    
    /// <summary>
    /// Runs only on the server once every client has the question: it enables the reveal buttons
    /// and End, hides Close and clears the loading overlay on all machines.
    /// </summary>
    private void AllPlayersLoaded()
    {
        allShowBtns.SetActive(true);

        host_TimerSlider.gameObject.SetActive(false);
        
        endQuestionBtn.SetActive(true);
        closeQuestionBtn.SetActive(false);
        
        gameHandler.LoadRpc(false);
        gameHandler.ShowLoading(false);
    }

    /// <summary>
    /// Host action that closes the buzzer, collects guess text or stops map clicks depending on the
    /// type, and marks the question answered everywhere; Close then replaces End.
    /// </summary>
    public void EndQuestion()
    {
        buzzerOffen = false;

        if (curQuestion.type == QuestionType.Guess)
        {
            EndSchaetzRPC();
        } else if (curQuestion.type == QuestionType.Map)
        {
            EndMapRPC();
        }
        
        endQuestionBtn.SetActive(false);
        closeQuestionBtn.SetActive(true);
        
        EndQuestionRPC();
    }

    [ClientRpc]
    private void EndSchaetzRPC()
    {
        if (isServer)
        {
            return;
        }
        
        // Each client submits its current text here as well, on top of the live updates sent from
        // ChangeTextFieldInput.
        playerHandler.SetSchaetzAntwortPlayer(gameHandler.GetMyId(), guessInput.text);
        guessInput.gameObject.SetActive(false);
    }

    [ClientRpc]
    private void EndMapRPC()
    {
        if (isServer)
        {
            return;
        }

        // Stops further PressImage clicks on this client.
        isMapQuestion = false;
    }

    [ClientRpc]
    private void EndQuestionRPC()
    {
        boardHandler.QuestionAnswered(curCol, curRow);
        
        if (curQuestion.type != QuestionType.Map)
        {
            playerHandler.DeactivateBuzzer();
        }
        
        if (isServer)
        {
            return;
        }
        // The buzzer image is greyed on clients for every type.
        buzzerImg.color = gameHandler.GetBuzzerDeactiveColor();
    }

    [Server]
    public void CloseQuestion()
    {
        CloseQuestionRPC();
    }

    [ClientRpc]
    private void CloseQuestionRPC()
    {
        audioHandler.Stop();
        playerHandler.ResetForNewQuestion(QuestionType.Buzzer);
        StopAllCoroutines();
        if (isServer)
        {
            host_TimerSlider.gameObject.SetActive(false);
        }
        else
        {
            client_TimerSlider.gameObject.SetActive(false);
        }

        playerHandler.DeactivateBuzzer();
        boardHandler.QuestionClosed(curCol, curRow);
        
        gameHandler.SwitchQuestionPanel(false);
    }

    [Client]
    public void Buzzer()
    {
        BuzzerCMD(gameHandler.GetMyId());
    }

    [Command(requiresAuthority = false)]
    private void BuzzerCMD(int _playerID)
    {
        if (!buzzerOffen || buzzerGesperrt[_playerID])
        {
            return;
        }
        
        buzzerOffen = false;

        BuzzerRPC(_playerID);

        // Buzzing hides the image from clients and shows the host frame again.
        HideImage();
        
        buzzered = _playerID;
        // Opens the host's judging panel; TimerOver also checks this panel to choose between
        // Incorrect and EndQuestion.
        correctnessDeciderPanel.SetActive(true);
    }

    [ClientRpc]
    private void BuzzerRPC(int _playerID)
    {
        audioHandler.PlayBuzzerSound();
        audioHandler.Stop();

        if (curTimer != null)
        {
            StopCoroutine(curTimer);
        }
        
        playerHandler.PlayerBuzzered(_playerID);
        
        if (isServer)
        {
            return;
        }

        buzzerImg.color = _playerID == gameHandler.GetMyId() ? gameHandler.GetBuzzerPressedColor() : gameHandler.GetBuzzerDeactiveColor();
    }
    
    [Server]
    public void LockBuzzer(int _playerID)
    {
        if (curQuestion.type == QuestionType.Guess || curQuestion.type == QuestionType.Map)
        {
            return;
        }

        if (buzzerGesperrt.Length <= _playerID)
        {
            return;
        }
        
        buzzerGesperrt[_playerID] = !buzzerGesperrt[_playerID];
        LockBuzzerRPC(_playerID, buzzerGesperrt[_playerID], buzzerOffen);
    }

    [ClientRpc]
    private void LockBuzzerRPC(int _playerID, bool _locked, bool _buzzerFrei)
    {
        // A player shows as locked when the own flag is set or when the buzzer is closed for
        // everyone.
        playerHandler.LockPlayerBuzzer(_playerID, _locked | !_buzzerFrei);
        if (gameHandler.GetMyId() == _playerID && !isServer)
        {
            buzzerImg.color = _locked || !_buzzerFrei ? gameHandler.GetBuzzerDeactiveColor() : gameHandler.GetBuzzerReadyColor();
        }
    }
    
    [Client]
    public void ChangeTextFieldInput()
    {
        if (!guessInput.interactable)
        {
            return;
        }
        ChangeTextFieldInputCMD(gameHandler.GetMyId(), guessInput.text);
    }

    [Command(requiresAuthority = false)]
    private void ChangeTextFieldInputCMD(int _playerID, string _input)
    {
        playerHandler.SetSchaetzAntwortPlayer(_playerID, _input);
        if (gameHandler.IsTeamMode())
        {
            // In team mode the text is mirrored to the teammate: id - (id % 2) * 2 + 1 maps 4 to 5
            // and 5 to 4, pairing ids 2n and 2n+1.
            ChangeTextFieldInputRPC(_playerID - _playerID % 2 * 2 + 1, _input);
        }
    }
    
    [ClientRpc]
    private void ChangeTextFieldInputRPC(int _playerId, string _input)
    {
        if (isServer)
        {
            return;
        }
        
        if (gameHandler.GetMyId() == _playerId)
        {
            guessInput.text = _input;
        }
    }

    /// <summary>
    /// In team mode, selecting the field locks the teammate's field and deselecting unlocks it, so
    /// only one of the pair can type at a time.
    /// </summary>
    public void SelectInput(bool _select)
    {
        if (!gameHandler.IsTeamMode())
        {
            return;
        }
        
        LockGuessCmd(gameHandler.GetMyId(), _select);
    }

    [Command(requiresAuthority = false)]
    private void LockGuessCmd(int _playerId, bool _lock)
    {
        // Same partner mapping as in ChangeTextFieldInputCMD.
        LockGuessRpc(_playerId - _playerId % 2 * 2 + 1, _lock);
    }
    
    [ClientRpc]
    private void LockGuessRpc(int _playerId, bool _select)
    {
        if (gameHandler.GetMyId() != _playerId)
        {
            return;
        }
        
        guessInput.interactable = !_select;
    }

    /// <summary>
    /// Turns the mouse position into local coordinates of the client image and sends them with the
    /// player id; ignored unless a map question is running.
    /// </summary>
    public void PressImage()
    {
        if (!isMapQuestion)
        {
            return;
        }
        
        RectTransformUtility.ScreenPointToLocalPointInRectangle(client_Image.rectTransform, Mouse.current.position.ReadValue(), null, out var localPos);
        PressedImageCMD(gameHandler.GetMyId(), localPos.x, localPos.y);
    }

    [Command(requiresAuthority = false)]
    private void PressedImageCMD(int _playerIndex, float _x, float _y)
    {
        if (gameHandler.IsTeamMode())
        {
            _playerIndex /= 2;
        }
        coordsX[_playerIndex] = _x;
        coordsY[_playerIndex] = _y;
        
        // Reverses the marker placement in SetUpQuestion, turning local coordinates back into
        // texture pixels. The stored answer is the pixel distance to curQuestion.coords, for
        // example a click at (103, 54) against (100, 50) gives 5.
        int pressedX = (int) ((_x - host_ImageContainer.rect.x) * questionTexture.width / host_ImageContainer.rect.width);
        int pressedY = (int) ((_y - host_ImageContainer.rect.y) * questionTexture.height / host_ImageContainer.rect.height);
        playerHandler.SetSchaetzAntwortItem(_playerIndex, Mathf.Sqrt(Mathf.Pow(pressedX - curQuestion.coords[0], 2) + Mathf.Pow(pressedY - curQuestion.coords[1], 2)).ToString());
        SetMarkerRPC(_playerIndex, _x, _y);
    }

    [ClientRpc]
    private void SetMarkerRPC(int _playerIndex, float _x, float _y)
    {
        // Runs on the host too, so host markers follow the clicks; on clients the move shows only
        // on markers that are active.
        mapMarker[_playerIndex].transform.localPosition = new Vector3(_x, _y);
    }

    /* Buttons
     * 
     * Text (Q/A)
     * Image (Q/A)
     * LineUp
     * Coords
     * Sound (Q/A)
     * 
     * Correct/Wrong
     * Next Question
     * 
     * Allow Input/No Input
     */

    [Server]
    public void ShowQuestionTxt()
    {
        showQuestionTextBtn.SetActive(false);
        
        host_QuestionText.color = Color.black;
        ShowQuestionTxtRPC();
    }

    [ClientRpc]
    private void ShowQuestionTxtRPC()
    {
        if (isServer)
        {
            return;
        }
        
        client_QuestionTxt.gameObject.SetActive(true);
        client_QuestionTxt.text = curQuestion.question;
    }

    [Server]
    public void ShowAnswerTxt()
    {
        showAnswerTextBtn.SetActive(false);
        
        host_AnswerText.color = Color.black;
        ShowAnswerTxtRPC();
    }

    [ClientRpc]
    private void ShowAnswerTxtRPC()
    {
        if (isServer)
        {
            return;
        }
        
        client_AnswerObj.SetActive(true);
        client_AnswerTxt.text = curQuestion.answer;
    }

    [Server]
    public void ShowNextLineUp()
    {
        // Starting from -1, the first call reveals entry 0; with three entries the third call
        // reveals entry 2 and hides the button.
        curLineup++;
        
        if (curLineup == curQuestion.lineup.Length - 1)
        {
            showNextLineupBtn.SetActive(false);
        }

        lineups[curLineup].color = Color.black;
        
        ShowNextLineUpRPC(curLineup);
    }
    
    [ClientRpc]
    private void ShowNextLineUpRPC(int _currLineup)
    {
        // Clients append a new line for each reveal instead of recolouring, so entries appear in
        // reveal order.
        TMP_Text curTxt = Instantiate(lineupPrefab, client_LineupHolder).GetComponent<TMP_Text>();
        curTxt.text = curQuestion.lineup[_currLineup];
    }

    [Server]
    public void ShowQuestionImage()
    {
        hideImageBtn.SetActive(true);
        
        showQuestionImageBtn.SetActive(false);
        // Showing one image offers the button for the other image if it exists; ShowAnswerImage
        // does the reverse.
        showAnswerImageBtn.SetActive(curQuestion.mediaSize[2] > 0);
        
        ShowQuestionImageRPC();
    }

    [ClientRpc]
    private void ShowQuestionImageRPC()
    {
        // Also runs on the host, where leaving out the second argument hides the host frame.
        DisplayImage(questionTexture);
    }

    [Server]
    public void ShowAnswerImage()
    {
        hideImageBtn.SetActive(true);
        
        showAnswerImageBtn.SetActive(false);
        showQuestionImageBtn.SetActive(curQuestion.mediaSize[0] > 0);
        
        ShowAnswerImageRPC();
    }
    
    [ClientRpc]
    private void ShowAnswerImageRPC()
    {
        DisplayImage(answerTexture);
    }

    /// <summary>
    /// Sizes the container to the texture: if scaling to width 1000 leaves a height of at most 250,
    /// the width is 1000; otherwise the height is 500 and the width keeps the aspect ratio.
    /// Example: 2000x400 gives 1000x200, and 800x600 gives about 667x500.
    /// </summary>
    private void DisplayImage(Texture2D _texture, bool _showBorder = false)
    {
        float factor = 1000f / _texture.width;
        
        bool imageIsWider = _texture.height * factor <= 250; 
        
        float containerWidth = imageIsWider ? 1000 : _texture.width * (500f / _texture.height);
        float containerHeight = imageIsWider ? _texture.height * factor : 500;

        // Host and clients have separate image objects, chosen by isServer.
        RectTransform container = isServer ? host_ImageContainer : client_ImageContainer;
        RawImage image = isServer ? host_Image : client_Image;
        
        container.sizeDelta = new Vector2(containerWidth, containerHeight);
        container.gameObject.SetActive(true);
        image.texture = _texture;

        if (isServer)
        {
            // The host frame is 20 larger than the image in each dimension.
            host_ImageBackground.sizeDelta = new Vector2(containerWidth + 20, containerHeight + 20);
            host_ImageBackground.gameObject.SetActive(_showBorder);
        }
    }

    /// <summary>
    /// Hides the image from clients but keeps it on the host, where the frame is shown again around
    /// it; both image buttons come back for whichever images exist.
    /// </summary>
    public void HideImage()
    {
        HideImageRpc();
        
        hideImageBtn.SetActive(false);

        showQuestionImageBtn.SetActive(curQuestion.mediaSize[0] > 0);
        showAnswerImageBtn.SetActive(curQuestion.mediaSize[2] > 0);

        // Reads the host image texture; with no texture there is nothing to frame.
        Texture texture = host_Image.texture;
        
        if (texture == null)
        {
            return;
        }

        // Same sizing rule as DisplayImage with the 20 units of frame already added, for example a
        // 2000x400 texture gives a 1020x220 frame.
        float factor = 1000f / texture.width;
        
        bool textureIsWider = texture.height * factor <= 250; 
        
        float containerWidth = textureIsWider ? 1020 : texture.width * (500f / texture.height) + 20;
        float containerHeight = textureIsWider ? texture.height * factor + 20 : 520;
        
        host_ImageBackground.sizeDelta = new Vector2(containerWidth, containerHeight);
        host_ImageBackground.gameObject.SetActive(true);
    }
    
    [ClientRpc]
    private void HideImageRpc()
    {
        if (isServer)
        {
            return;
        }
        
        client_Image.gameObject.SetActive(false);
    }

    [Server]
    public void PlayQuestionSound(float _length)
    {
        // -1 selects the length typed into customQuestionAudioInput; non-numeric text makes
        // float.Parse throw, and nothing is played.
        if (_length == -1)
        {
            _length = float.Parse(customQuestionAudioInput.text);
        }
        PlayQuestionSoundRPC(_length);
    }

    [ClientRpc]
    private void PlayQuestionSoundRPC(float _length)
    {
        // questionAudio is set by LoadAudios on each machine, and the length goes to
        // audioHandler.PlayMedia unchanged.
        audioHandler.PlayMedia(questionAudio, _length);
    }

    [Server]
    public void PlayAnswerSound(float _length)
    {
        if (_length == -1)
        {
            // Same -1 rule as PlayQuestionSound, reading customAnswerAudioInput.
            _length = float.Parse(customAnswerAudioInput.text);
        }
        PlayAnswerSoundRPC(_length);
    }

    [ClientRpc]
    private void PlayAnswerSoundRPC(float _length)
    {
        audioHandler.PlayMedia(answerAudio, _length);
    }

    [Server]
    public void StopAudio()
    {
        StopAudioRpc();
    }
    
    [ClientRpc]
    private void StopAudioRpc()
    {
        audioHandler.Stop();
    }
    
    /// <summary>
    /// Guess questions send the server's stored answer for the team. Every other type is handled as
    /// a map question and makes that team's marker visible on clients, where SetMarkerRPC has
    /// already placed it.
    /// </summary>
    public void RevealPlayerAnswer(int _teamId)
    {
        if (curQuestion.type == QuestionType.Guess)
        {
            RevealGuessAnswerRPC(_teamId, playerHandler.GetSchaetzAntwort(_teamId));
        }
        else
        {
            RevealMapAnswerRPC(_teamId, coordsX[_teamId], coordsY[_teamId]);
        }
    }

    [ClientRpc]
    private void RevealGuessAnswerRPC(int _teamId, string _antwort)
    {
        if (isServer)
        {
            return;
        }

        playerHandler.SetSchaetzAntwortItem(_teamId, _antwort);
    }
    
    [ClientRpc]
    private void RevealMapAnswerRPC(int _teamId, float _x, float _y)
    {
        if (isServer)
        {
            return;
        }

        mapMarker[_teamId].SetActive(true);
    }

    [Server]
    public void ShowAnswerMarker()
    {
        showCoordsBtn.SetActive(false);
        
        ShowAnswerMarkerRPC();
    }

    [ClientRpc]
    private void ShowAnswerMarkerRPC()
    {
        if (isServer)
        {
            return;
        }
        
        client_Marker.SetActive(true);
        // Same pixel-to-local conversion as the host marker, using the client image's rect in
        // place of the host container.
        float imageX = curQuestion.coords[0] * client_Image.rectTransform.rect.width / questionTexture.width + client_Image.rectTransform.rect.x;
        float imageY = curQuestion.coords[1] * client_Image.rectTransform.rect.height / questionTexture.height + client_Image.rectTransform.rect.y;
        client_Marker.transform.localPosition = new Vector3(imageX, imageY);
    }

    [Server]
    public void GivePoints(int _teamId)
    {
        int res = gameHandler.AddPlayerPunkte(_teamId, (int) (curQuestion.wert * boardHandler.GetMultiplier()));
        gameHandler.PunkteChangedRPC(_teamId, res, 1);
    }

    public void Correct()
    {
        correctnessDeciderPanel.SetActive(false);
        // In team mode the buzzing player's id becomes a team id, for example player 3 belongs to
        // team 1.
        GivePoints(buzzered / (gameHandler.IsTeamMode() ? 2 : 1));
        
        ShowAnswerTxt();
        CorrectRPC();
    }

    [ClientRpc]
    private void CorrectRPC()
    {
        playerHandler.DeactivateBuzzer();

        if (isServer)
        {
            return;
        }
        
        buzzerImg.color = gameHandler.GetBuzzerDeactiveColor();
    }

    public void Incorrect()
    {
        correctnessDeciderPanel.SetActive(false);

        // The wrong player stays locked for the rest of this question, while the buzzer reopens
        // for the others below.
        buzzerGesperrt[buzzered] = true;
        int teamId = buzzered / (gameHandler.IsTeamMode() ? 2 : 1);
        // The penalty is the value times the penalty multiplier times the board multiplier,
        // truncated; for example 200 * 0.5 * 2 deducts 200.
        int strafe = (int) (curQuestion.wert * boardHandler.GetStrafeMultiplier() * boardHandler.GetMultiplier());
        int points = gameHandler.AddPlayerPunkte(teamId, -strafe);
        gameHandler.PunkteChangedRPC(teamId, points, -1);

        buzzerOffen = true;

        // The whole lock array is sent, so every machine resyncs all players' buzzer states.
        IncorrectRPC(buzzerGesperrt);
    }

    [ClientRpc]
    private void IncorrectRPC(bool[] _buzzerGesperrt)
    {
        // buzzerGesperrt was created with GetPlayerAnzahl entries, so the loop covers every
        // player.
        for (int i = 0; i < gameHandler.GetPlayerAnzahl(); i++)
        {
            playerHandler.LockPlayerBuzzer(i, _buzzerGesperrt[i]);
        }

        if (isServer)
        {
            return;
        }
        if (_buzzerGesperrt[gameHandler.GetMyId()])
        {
            buzzerImg.color = gameHandler.GetBuzzerDeactiveColor();
        }
        else
        {
            buzzerImg.color = gameHandler.GetBuzzerReadyColor();
        }
    }

    /// <summary>
    /// Reopens the buzzer without penalty and without locking the player who buzzed, so that player
    /// may buzz again.
    /// </summary>
    public void KeinAbzug()
    {
        correctnessDeciderPanel.SetActive(false);
        buzzerOffen = true;
        
        IncorrectRPC(buzzerGesperrt);
    }

    [Server]
    public void StartTimer(float _time)
    {
        // A negative time reads customTimerInput instead; non-numeric text makes float.Parse
        // throw, and no timer starts.
        if (_time < 0)
        {
            _time = float.Parse(customTimerInput.text);
        }

        StartTimerRPC(_time);
    }

    [ClientRpc]
    private void StartTimerRPC(float _time)
    {
        // Stopping the previous coroutine first keeps one countdown per machine.
        if (curTimer != null)
        {
            StopCoroutine(curTimer);
        }

        curTimer = StartCoroutine(Timer(_time));
    }

    /// <summary>
    /// Counts down in fixed-update steps and shows the remaining seconds rounded up, for example
    /// 2.3 shows 3. Each machine runs its own countdown, and only the server acts when it reaches
    /// zero.
    /// </summary>
    IEnumerator Timer(float _time)
    {
        Slider _timerSlider = isServer ? host_TimerSlider : client_TimerSlider;
        TMP_Text _timerText = isServer ? host_TimerText : client_TimerText;
        
        _timerSlider.gameObject.SetActive(true);
        _timerSlider.maxValue = _time;
        
        while (_time > 0)
        {
            _timerSlider.value = _time;
            _timerText.text = Mathf.Ceil(_time).ToString();
            yield return new WaitForFixedUpdate();
            _time -= Time.fixedDeltaTime;
        }

        _timerSlider.gameObject.SetActive(false);
        
        if (isServer)
        {
            TimerOver();
        }
    }

    [Server]
    private void TimerOver()
    {
        if (!timerForce)
        {
            return;
        }
        
        if (correctnessDeciderPanel.activeSelf)
        {
            Incorrect();
        }
        else
        {
            EndQuestion();
        }
    }

    [Server]
    public void StopTimer()
    {
        StopTimerRpc();
    }
    
    [ClientRpc]
    private void StopTimerRpc()
    {
        // If no timer has been started there is nothing to stop; otherwise the coroutine stops and
        // that side's slider is hidden.
        if (curTimer == null)
        {
            return;
        }
        
        StopCoroutine(curTimer);
        (isServer ? host_TimerSlider : client_TimerSlider).gameObject.SetActive(false);
    }

    [Server]
    public void ForceTimerToggle(bool _on)
    {
        timerForce = _on;
    }
}
