/*
 * Runs the board editor scene. It lists stored boards, creates or opens one, and edits its
 * questions, category names, colors and duels, saving each change through BoardSaver. Opening a
 * board (ChooseBoard, or SaveBoard for a new one) fills the shared fields board and questions and
 * builds one header plus one button per question. Later edits reach those structures through
 * currCollum and currRow. Question editing goes from OpenQuestionEdit through the media and lineup
 * handlers to SaveQuestionEdit, which recomputes the ready flags, while duel editing keeps the
 * open duel in currDuel and saves it before another is opened or the panel closes.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using TMPro;
using AnotherFileBrowser.Windows;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.InputSystem;

/// <summary>
/// Editor controller for the board scene; the IClick overloads at the end of the class route clicks
/// into the question editor.
/// </summary>
public class CreateScript : MonoBehaviour, IClick
{
    /// <summary>
    /// The first instance to wake takes this slot; Awake never replaces a value already set.
    /// </summary>
    public static CreateScript Instance;

    /// <summary>
    /// One header per category in column order, so the list index equals the header's collum value.
    /// </summary>
    private List<HeaderButtonScript> headerButtonScripts = new List<HeaderButtonScript>();
    /// <summary>
    /// Indexed [column][row], the same shape as questions, so a question's button can be recolored
    /// or relabeled after editing.
    /// </summary>
    private List<List<BoardButtonScript>> boardButtonScripts = new List<List<BoardButtonScript>>();
    /// <summary>
    /// The board currently open. It stays null until ChooseBoard or SaveBoard assigns it, and most
    /// Board and Duel panel methods read it.
    /// </summary>
    private BoardData board;
    /// <summary>
    /// questions[column][row], rebuilt whenever a board is opened or created.
    /// </summary>
    private List<List<Question>> questions;

    /// <summary>
    /// Button color for a question that fails the ready test in SaveQuestionEdit; green marks one
    /// that passes.
    /// </summary>
    private Color red = new Color(0.8f, 0.2f, 0.2f);
    private Color green = new Color(0.15f, 0.6f, 0.15f);
    [SerializeField] private AudioHandler audioHandler;

    [Header("Panels")]
    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject boardPanel;
    [SerializeField] private GameObject standardSettingsPanel;
    [SerializeField] private GameObject questionEditPanel;
    [SerializeField] private GameObject duelPanel;
    [SerializeField] private GameObject categorieNamePanel;
    [SerializeField] private GameObject settingsPanel;
    [SerializeField] private SettingsScript settingsScript;
    [SerializeField] private GameObject loadingScreen;

    [Header("StartPanel")]
    [SerializeField] private GameObject boardItemPref;
    [SerializeField] private Transform boardItemHolder;
    [SerializeField] private GameObject boardDelete;
    [SerializeField] private TMP_Text boardDeleteTxt;
    /// <summary>
    /// Name and list position of the board waiting in the delete dialog. DeleteBoard sets them and
    /// DeleteBoardYes uses them.
    /// </summary>
    private string deleteBoardName;
    private int deleteBoardIndex;

    [Header("Board Panel")]
    [SerializeField] private Transform boardHolder;
    [SerializeField] private GameObject headerPrefab;
    [SerializeField] private GameObject questionPrefab;

    [Header("Standard Settings Panel")]
    [SerializeField] private GameObject createUI;
    [SerializeField] private TMP_InputField nameInput;
    [SerializeField] private TMP_InputField collumsInput;
    [SerializeField] private TMP_InputField rowsInput;
    [SerializeField] private TMP_InputField strafeMultiplierInput;
    [SerializeField] private TMP_InputField lastMultiplierInput;
    [SerializeField] private TMP_InputField doubleForLastInput;
    [SerializeField] private TMP_InputField[] jokerInputs;
    [SerializeField] private CUIColorPicker standardColorPicker;
    [SerializeField] private CUIColorPicker headerColorPicker;
    [SerializeField] private CUIColorPicker disabledColorPicker;
    [SerializeField] private CUIColorPicker duelColorPicker;

    /// <summary>
    /// Selects the branch of SaveBoard. NewBoard sets it true; creating the board or cancelling
    /// sets it false again.
    /// </summary>
    private bool newBoard;

    [Header("Question Edit Panel")]
    [SerializeField] private GameObject normalQuestion;
    [SerializeField] private GameObject lineupQuestion;
    [SerializeField] private GameObject pickLocation;
    [SerializeField] private GameObject pickLocationPanel;
    [SerializeField] private RawImage pickLocationImage;
    [SerializeField] private GameObject marker;

    [SerializeField] private TMP_Text categorieText;
    [SerializeField] private TMP_InputField wertInput;
    [SerializeField] private TMP_Dropdown typeDropdown;
    [SerializeField] private TMP_InputField frageInput;
    [SerializeField] private RawImage frageImageDisplay;
    [SerializeField] private GameObject frageSoundButton;
    [SerializeField] private GameObject lineupPrefab;
    [SerializeField] private Transform lineupHolder;
    [SerializeField] private TMP_InputField antwortInput;
    [SerializeField] private RawImage antwortImageDisplay;
    [SerializeField] private GameObject antwortSoundButton;
    [SerializeField] private Toggle goldToggle;

    /// <summary>
    /// Column and row being edited. The question editor, the category rename panel and every media
    /// handler share them.
    /// </summary>
    private int currCollum;
    private int currRow;
    /// <summary>
    /// Assigned only by ChangeQuestionType and copied into the question by SaveQuestion.
    /// </summary>
    private QuestionType type;
    /// <summary>
    /// Textures shown in the editor. They start as 1x1 placeholders and Texture2D.LoadImage resizes
    /// them to the loaded picture.
    /// </summary>
    private Texture2D questionImage;
    private Texture2D answerImage;
    /// <summary>
    /// Clips used only by PlayAudio for previews; the stored bytes live on the Question itself.
    /// </summary>
    private AudioClip questionSound;
    private AudioClip answerSound;
    /// <summary>
    /// Lineup entries in display order; each item's lineupIndex is kept equal to its position in
    /// this list.
    /// </summary>
    private List<LineUpItemScript> lineupItems = new List<LineUpItemScript>();
    /// <summary>
    /// Picked map location as {x, y} in pixels of questionImage, measured from its bottom-left
    /// corner, or null when none is picked.
    /// </summary>
    private int[] coords;
    /// <summary>
    /// Entry chosen by SwitchLineUp; EinfuegenLineUp swaps it with the clicked target.
    /// </summary>
    private int switchLineUp;

    [Header("Duel Panel")]
    [SerializeField] private TMP_Dropdown duelCollumDropdown;
    [SerializeField] private TMP_Dropdown duelRowDropdown;
    [SerializeField] private TMP_InputField duelQuestionInput;
    [SerializeField] private Transform duelHolder;
    [SerializeField] private GameObject duelPrefab;
    [SerializeField] private Transform duelAnswerHolder;
    [SerializeField] private GameObject duelAnswerPrefab;
    [SerializeField] private GameObject deleteDuelObj;
    [SerializeField] private GameObject duelDownloadButton;
    /// <summary>
    /// Duel shown in the editor, or null when none is open; SaveDuel writes the panel fields into
    /// it.
    /// </summary>
    private Duel currDuel;
    /// <summary>
    /// Position in the sorted duel file list that waits for delete confirmation.
    /// </summary>
    private int deleteDuel;
    /// <summary>
    /// Answer position chosen by SwitchDuelAnswer, moved by EinfuegenDuelAnswer.
    /// </summary>
    private int switchAntwort;

    [Header("Categorie Name Panel")]
    [SerializeField] private TMP_InputField categorieNameInput;

    private void Awake() {
        if(Instance == null) {
            Instance = this;
        }
    }

    void Start()
    {
        // OpenQuestionEdit loads bytes into these existing textures, so they must exist before the
        // first question is opened.
        questionImage = new Texture2D(1, 1);
        answerImage = new Texture2D(1, 1);

        LoadDirectories();
    }

    private void LoadDirectories() {
        // CreateDirectory does nothing when the folder already exists, so a first run simply shows
        // an empty list.
        Directory.CreateDirectory(Application.persistentDataPath + "/Boards");
        string[] directories = Directory.GetDirectories(Application.persistentDataPath + $"/Boards");

        // Counts only boards that loaded, so each item's index matches its position among the list
        // children.
        int h = 0;

        for(int i = 0; i < directories.Length; i++) {
            BoardData _board = BoardSaver.LoadBoard(directories[i]);
            // Folders that BoardSaver cannot read as a board get no item.
            if(_board == null) { continue; }

            BoardItemScript _buttonItem = Instantiate(boardItemPref, boardItemHolder).GetComponent<BoardItemScript>();
            _buttonItem.StartUp(this, _board.boardName, h);
            _buttonItem.IsReady(_board.finished);
            h++;
        }
    }

    public void BackToMain() {
        // Loads the scene at build index 0.
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Clears the list and rebuilds it from disk, so changes made while editing, such as a board
    /// becoming finished, show up.
    /// </summary>
    public void BackToMenue() {
        for(int i = 0; i < boardItemHolder.childCount; i++) {
            Destroy(boardItemHolder.GetChild(i).gameObject);
        }

        LoadDirectories();
        boardPanel.SetActive(false);
        startPanel.SetActive(true);
    }

    public void OpenSettings() {
        // Toggles visibility, which lets CloseSettings reuse it; calling it while the panel is
        // closed would open it.
        settingsPanel.SetActive(!settingsPanel.activeSelf);
    }

    public void CloseSettings() {
        OpenSettings();
    }

    #region Start Panel

    /// <summary>
    /// The filter names txt files, but a folder browser opens, and the chosen folder is read as a
    /// board folder with a Duels subfolder.
    /// </summary>
    public void UploadBoard() {
        BrowserProperties _props = new BrowserProperties();
        _props.filter = "txt files (*.txt)|*.txt|All Files (*.*)|*.*";
        _props.filterIndex = 0;

        new FileBrowser().OpenFolderBrowser(_props, (path) => { LoadBoard(path); });
    }

    /// <summary>
    /// Imports a board folder. It reads the board data, its questions by their Q-column-row names
    /// and its duel files, writes all of them through BoardSaver, and adds a list item. If the
    /// board cannot be read, it returns without adding anything.
    /// </summary>
    private void LoadBoard(string _path) {
        BoardData _board = BoardSaver.LoadBoard(_path);
        if(_board == null) { return; }

        List<Question> _allNewQuestions = new List<Question>();
        for(int i = 0; i < _board.categorieNames.Length; i++) {
            for(int j = 0; j < _board.rows; j++) {
                // Names follow "Q-{column}-{row}"; for example, column 2, row 0 gives "Q-2-0".
                _allNewQuestions.Add(BoardSaver.LoadQuestion("Q-" + i + "-" + j));
            }
        }

        List<Duel> _allNewDuels = new List<Duel>();
        string[] files = Directory.GetFiles(_path + "/Duels");
        // Sorting gives a fixed order, and each duel's index becomes its position in it, so three
        // files get indices 0, 1 and 2.
        Array.Sort(files);
        for(int i = 0; i < files.Length; i++) {
            _allNewDuels.Add(BoardSaver.LoadDuelFromPath(files[i]));
            _allNewDuels[i].index = i;
        }

        // The board data is saved before its questions and duels.
        BoardSaver.SaveBoard(_board);
        for(int i = 0; i < _allNewQuestions.Count; i++) {
            BoardSaver.SaveQuestion(_allNewQuestions[i]);
        }
        for(int i = 0; i < files.Length; i++) {
            BoardSaver.SaveDuel(_allNewDuels[i]);
        }

        BoardItemScript _buttonItem = Instantiate(boardItemPref, boardItemHolder).GetComponent<BoardItemScript>();
        // The new item is the last child, so its index is childCount - 1.
        _buttonItem.StartUp(this, _board.boardName, boardItemHolder.childCount -1);
        _buttonItem.IsReady(_board.finished);
    }

    public void DownloadBoard() {
        BrowserProperties _props = new BrowserProperties();
        _props.filter = "txt files (*.txt)|*.txt|All Files (*.*)|*.*";
        _props.filterIndex = 0;

        new FileBrowser().OpenFolderBrowser(_props, (path) => { SpeicherBoard(path); });
    }

    /// <summary>
    /// Exports the open board to _path/boardName, with questions under Questions and duels under
    /// Duels. Duels are read from the stored board folder, not from memory, and renumbered by
    /// sorted file order.
    /// </summary>
    private void SpeicherBoard(string _path) {
        BoardSaver.SaveBoardToPath(board, _path + "/" + board.boardName);

        for(int i = 0; i < questions.Count; i++) {
            // Every column has board.rows questions, so the first column's count serves as the
            // bound for all of them.
            for(int j = 0; j < questions[0].Count; j++) {
                BoardSaver.SaveQuestionToPath(questions[i][j], _path + "/" + board.boardName + "/Questions");
            }
        }

        string[] files = Directory.GetFiles(Application.persistentDataPath + $"/Boards/" + board.boardName + "/Duels");
        Array.Sort(files);
        for(int i = 0; i < files.Length; i++) {
            Duel _saveDuel = BoardSaver.LoadDuelFromPath(files[i]);
            _saveDuel.index = i;
            BoardSaver.SaveDuelToPath(_saveDuel, _path + "/" + board.boardName + "/Duels");
        }
    }

    /// <summary>
    /// Only opens the confirmation dialog; nothing is deleted until DeleteBoardYes runs.
    /// </summary>
    public void DeleteBoard(string _name, int _boardIndex) {
        deleteBoardName = _name;
        deleteBoardIndex = _boardIndex;

        boardDeleteTxt.text = $"Do you really want to Delete \"{deleteBoardName}\"?";
        boardDelete.SetActive(true);
    }

    public void DeleteBoardNo() {
        boardDelete.SetActive(false);
    }

    public void DeleteBoardYes() {
        // The recursive delete removes the board folder together with its questions and duels.
        Directory.Delete(Application.persistentDataPath + "/Boards/" + deleteBoardName, true);

        // Destroy takes effect at the end of the frame, so childCount and child positions stay the
        // same during the loop below. Each later item is renumbered one lower; deleting item 1 of
        // 4 turns items 2 and 3 into 1 and 2.
        Destroy(boardItemHolder.GetChild(deleteBoardIndex).gameObject);
        for(int i = deleteBoardIndex + 1; i < boardItemHolder.childCount; i++) {
            boardItemHolder.GetChild(i).GetComponent<BoardItemScript>().SetBoardIndex(i - 1);
        }
        boardDelete.SetActive(false);
    }

    public void BoardClick(string name) {
        ChooseBoard(name);
    }

    /// <summary>
    /// Loads the named board and rebuilds the grid. It destroys the old headers and buttons, then
    /// adds a header for each column followed by that column's questions, so children are laid out
    /// column by column. A button is green when the stored question is ready and red otherwise.
    /// </summary>
    public void ChooseBoard(string _boardName)
    {
        loadingScreen.SetActive(true);

        board = BoardSaver.LoadBoard(Application.persistentDataPath + "/Boards/" + _boardName);

        int _collums = board.categorieNames.Length;
        int _rows = board.rows;

        // Cell and spacing sizes fill exactly 1650 by 950 units, with each column holding a header
        // plus rows questions. For 5 by 5: cell width 1650/5.5 = 300 and spacing 1650/(5.5*4*2) =
        // 37.5, so 5*300 + 4*37.5 = 1650. In height, 6 cells of 950/6.5 ≈ 146.2 plus 5 gaps of
        // 950/65 ≈ 14.6 add up to 950.
        boardHolder.GetComponent<GridLayoutGroup>().cellSize = new Vector2(1650 / (_collums + 0.5f), 950 / (_rows + 1.5f));
        boardHolder.GetComponent<GridLayoutGroup>().spacing = new Vector2((1650 / ((_collums + 0.5f) * (_collums - 1) * 2)), (950 / ((_rows + 1.5f) * _rows * 2)));

        questions = new List<List<Question>>();

        for(int i = 0; i < headerButtonScripts.Count; i++)
        {
            Destroy(headerButtonScripts[i].gameObject);
        }
        headerButtonScripts = new List<HeaderButtonScript>();

        for(int i = 0; i < boardButtonScripts.Count; i++)
        {
            for(int j = 0; j < boardButtonScripts[i].Count; j++)
            {
                Destroy(boardButtonScripts[i][j].gameObject);
            }
        }
        boardButtonScripts = new List<List<BoardButtonScript>>();

        for(int i = 0; i < _collums; i++)
        {
            // Both outer lists get this column's inner list before the row loop appends to it.
            questions.Add(new List<Question>());
            boardButtonScripts.Add(new List<BoardButtonScript>());

            HeaderButtonScript headerIns = Instantiate(headerPrefab, boardHolder).GetComponent<HeaderButtonScript>();
            headerButtonScripts.Add(headerIns);
            headerIns.nameText.text = board.categorieNames[i];
            headerIns.collum = i;

            for(int j = 0; j < _rows; j++)
            {
                Question _question = BoardSaver.LoadQuestion("Q-" + i + "-" + j);
                questions[i].Add(_question);

                BoardButtonScript _button = Instantiate(questionPrefab, boardHolder).GetComponent<BoardButtonScript>();
                // StartUp takes the row before the column.
                _button.StartUp(this, _question.wert, _question.ready ? green : red, j, i);
                boardButtonScripts[i].Add(_button);

            }
        }

        startPanel.SetActive(false);
        boardPanel.SetActive(true);

        loadingScreen.SetActive(false);
    }

    /// <summary>
    /// Opens the settings panel in creation mode with defaults: 5 by 5, the listed multipliers and
    /// colors, and createUI visible.
    /// </summary>
    public void NewBoard() {
        startPanel.SetActive(false);
        standardSettingsPanel.SetActive(true);

        createUI.SetActive(true);
        nameInput.text = "";
        collumsInput.text = "5";
        rowsInput.text = "5";
        // float.ToString uses the current culture, as does float.Parse in SaveBoard, so the
        // default text parses back.
        strafeMultiplierInput.text = 0.5f.ToString();
        lastMultiplierInput.text = "2";
        doubleForLastInput.text = "5";
        standardColorPicker.Color = new Color(1f, 0.45f, 0.7f);
        headerColorPicker.Color = new Color(1f, 1f, 1f);
        disabledColorPicker.Color = new Color(0.4f, 0.4f, 0.4f);
        duelColorPicker.Color = new Color(0.8f, 0.7f, 0.1f);

        // SaveBoard checks this flag and creates a new board instead of updating the open one.
        newBoard = true;
        
    }

    /// <summary>
    /// Fills the panel with the open board's multipliers and colors. createUI is hidden here and
    /// shown again only by NewBoard.
    /// </summary>
    public void OpenStandardSettings() {
        boardPanel.SetActive(false);
        standardSettingsPanel.SetActive(true);

        strafeMultiplierInput.text = board.strafeMultiplier.ToString();
        lastMultiplierInput.text = board.lastMultiplier.ToString();
        doubleForLastInput.text = board.moreForLast.ToString();

        // Colors are stored as three floats r, g, b; alpha is not kept.
        standardColorPicker.Color = new Color(board.colorQuestion[0], board.colorQuestion[1], board.colorQuestion[2]);
        headerColorPicker.Color = new Color(board.colorHeader[0], board.colorHeader[1], board.colorHeader[2]);
        disabledColorPicker.Color = new Color(board.colorAnswered[0], board.colorAnswered[1], board.colorAnswered[2]);
        duelColorPicker.Color = new Color(board.colorDuelQuestion[0], board.colorDuelQuestion[1], board.colorDuelQuestion[2]);

        createUI.SetActive(false);
    }

    /// <summary>
    /// In edit mode it copies the multipliers and colors into the open board and saves it. In
    /// creation mode it checks size and name, builds a BoardData with default categories and
    /// questions, saves it all, builds the grid and leaves creation mode. int.Parse and float.Parse
    /// throw on text that is not a number.
    /// </summary>
    public void SaveBoard() {
        if(!newBoard) {
            board.strafeMultiplier = float.Parse(strafeMultiplierInput.text);
            board.lastMultiplier = float.Parse(lastMultiplierInput.text);
            board.moreForLast = int.Parse(doubleForLastInput.text);

            board.colorHeader = new float[] { headerColorPicker.Color.r, headerColorPicker.Color.g, headerColorPicker.Color.b };
            board.colorQuestion = new float[] { standardColorPicker.Color.r, standardColorPicker.Color.g, standardColorPicker.Color.b };
            board.colorAnswered = new float[] { disabledColorPicker.Color.r, disabledColorPicker.Color.g, disabledColorPicker.Color.b };
            board.colorDuelQuestion = new float[] { duelColorPicker.Color.r, duelColorPicker.Color.g, duelColorPicker.Color.b };

            BoardSaver.SaveBoard(board);

            standardSettingsPanel.SetActive(false);
            boardPanel.SetActive(true);
            return;
        } else {
            // Needs at least one column and one row; otherwise the panel stays open and nothing is
            // written.
            if(int.Parse(collumsInput.text) < 1 || int.Parse(rowsInput.text) < 1) { return; }
            // A name that already has a folder is refused, because boards are stored in folders by
            // name.
            if(Directory.Exists(Application.persistentDataPath + "/Boards/" + nameInput.text)) { return; }

            board = new BoardData();
            board.boardName = nameInput.text;
            board.categorieNames = new string[int.Parse(collumsInput.text)];
            for(int i = 0; i < board.categorieNames.Length; i++) {
                board.categorieNames[i] = "Empty Category";
            }
            board.rows = int.Parse(rowsInput.text);

            // Flat per-question arrays of length columns * rows, addressed as column * rows + row.
            board.punkte = new int[board.categorieNames.Length * board.rows];
            board.ready = new bool[board.categorieNames.Length * board.rows];
            board.team = new bool[board.categorieNames.Length * board.rows];

            board.strafeMultiplier = float.Parse(strafeMultiplierInput.text);
            board.lastMultiplier = float.Parse(lastMultiplierInput.text);
            board.moreForLast = int.Parse(doubleForLastInput.text);

            board.colorHeader = new float[] { headerColorPicker.Color.r, headerColorPicker.Color.g, headerColorPicker.Color.b };
            board.colorQuestion = new float[] { standardColorPicker.Color.r, standardColorPicker.Color.g, standardColorPicker.Color.b };
            board.colorAnswered = new float[] { disabledColorPicker.Color.r, disabledColorPicker.Color.g, disabledColorPicker.Color.b };
            board.colorDuelQuestion = new float[] { duelColorPicker.Color.r, duelColorPicker.Color.g, duelColorPicker.Color.b };

            // The board is saved here and again below, once punkte has been filled.
            BoardSaver.SaveBoard(board);


            int _collums = board.categorieNames.Length;
            int _rows = board.rows;

            boardHolder.GetComponent<GridLayoutGroup>().cellSize = new Vector2(1650 / (_collums + 0.5f), 950 / (_rows + 1.5f));
            boardHolder.GetComponent<GridLayoutGroup>().spacing = new Vector2((1650 / ((_collums + 0.5f) * (_collums - 1) * 2)), (950 / ((_rows + 1.5f) * _rows * 2)));

            questions = new List<List<Question>>();

            questions = new List<List<Question>>();

            for(int i = 0; i < headerButtonScripts.Count; i++)
            {
                Destroy(headerButtonScripts[i].gameObject);
            }
            headerButtonScripts = new List<HeaderButtonScript>();

            for(int i = 0; i < boardButtonScripts.Count; i++)
            {
                for(int j = 0; j < boardButtonScripts[i].Count; j++)
                {
                    Destroy(boardButtonScripts[i][j].gameObject);
                }
            }
            boardButtonScripts = new List<List<BoardButtonScript>>();

            for(int i = 0; i < _collums; i++) {
                questions.Add(new List<Question>());
                boardButtonScripts.Add(new List<BoardButtonScript>());

                HeaderButtonScript headerIns = Instantiate(headerPrefab, boardHolder).GetComponent<HeaderButtonScript>();
                headerButtonScripts.Add(headerIns);
                headerIns.nameText.text = "Empty Category";
                headerIns.collum = i;

                for(int j = 0; j < _rows; j++) {
                    Question _question = new Question();
                    questions[i].Add(_question);

                    // Default values rise by row, from 200 at row 0 to 600 at row 4. With 5 rows,
                    // column 1 row 2 sits at flat index 7 with value 400.
                    board.punkte[i * _rows + j] = (j + 2) * 100;
                    _question.wert = (j + 2) * 100;

                    // Four byte lengths: question image, question audio, answer image, answer
                    // audio. Zero means absent.
                    _question.mediaSize = new int[4];
                    _question.categorie = i;
                    _question.index = j;
                    _question.type = QuestionType.Buzzer;

                    BoardButtonScript _button = Instantiate(questionPrefab, boardHolder).GetComponent<BoardButtonScript>();
                    // New questions have no text or answer yet, so they start red.
                    _button.StartUp(this, _question.wert, red, j, i);
                    boardButtonScripts[i].Add(_button);

                    BoardSaver.SaveQuestion(_question);
                }
            }
            BoardSaver.SaveBoard(board);

            // From now on SaveBoard updates this board instead of creating another.
            newBoard = false;
        }

        createUI.SetActive(false);
        standardSettingsPanel.SetActive(false);
        boardPanel.SetActive(true);
    }

    public void CancelBoardCreation() {
        newBoard = false;
        standardSettingsPanel.SetActive(false);
        startPanel.SetActive(true);
    }

    #endregion

    #region Board Panel
    public void QuestionClick(int collum, int row) {
    }

    /// <summary>
    /// Stores the column in currCollum, which the question editor shares, and opens the rename
    /// panel with the current name.
    /// </summary>
    public void CategorieClick(int collum) {
        currCollum = collum;

        categorieNameInput.text = board.categorieNames[collum];
        categorieNamePanel.SetActive(true);
    }

    /// <summary>
    /// Updates the board data and the header label together, then saves the board.
    /// </summary>
    public void ChangeCatgorieName() {
        board.categorieNames[currCollum] = categorieNameInput.text;
        headerButtonScripts[currCollum].nameText.text = board.categorieNames[currCollum];
        BoardSaver.SaveBoard(board);
        categorieNamePanel.SetActive(false);
    }

    /// <summary>
    /// Coroutine that fills the question editor from questions[collum][row] and then shows it. It
    /// yields while audioHandler converts audio flagged in newAudio, so the panel appears only once
    /// such clips are ready. Other audio is converted at once by WavUtility.
    /// </summary>
    public IEnumerator OpenQuestionEdit(int collum, int row) {
        categorieText.text = $"Categorie: {board.categorieNames[collum]}";

        currCollum = collum;
        currRow = row;
        Question _question = questions[currCollum][currRow];

        // The enum value is used as the dropdown index, so the dropdown options must follow
        // QuestionType's order.
        typeDropdown.value = (int)_question.type;
        if(_question.type == QuestionType.Lineup) {
            normalQuestion.SetActive(false);
            lineupQuestion.SetActive(true);
        } else {
            lineupQuestion.SetActive(false);
            normalQuestion.SetActive(true);
        }
        // The location picker is shown only for Map questions.
        pickLocation.SetActive(_question.type == QuestionType.Map);

        wertInput.text = _question.wert.ToString();
        goldToggle.isOn = _question.gold;
        frageInput.text = _question.question;
        antwortInput.text = _question.answer;

        // Old lineup items are destroyed and the list is reset, so AddLineUp numbers the rebuilt
        // entries from 0.
        for(int i = 0; i < lineupHolder.childCount; i++)
        {
            Destroy(lineupHolder.GetChild(i).gameObject);
        }
        lineupItems = new List<LineUpItemScript>();

        if(_question.type == QuestionType.Lineup) {
            // AddLineUp appends, so item i is the one just created for entry i.
            for(int i = 0; i < _question.lineup.Length; i++) {
                AddLineUp();
                lineupItems[i].lineUpInput.text = _question.lineup[i];
            }
        }
        

        // mediaSize[0] is the question image's byte count; a positive value means there are bytes
        // to load.
        if(_question.mediaSize[0] > 0) {
            questionImage.LoadImage(_question.image);
            DisplayImage(true);
        } else {
            frageImageDisplay.gameObject.SetActive(false);
        }
        // Questions saved without newAudio get an all-false pair, which sends their audio down the
        // WavUtility path.
        if(_question.newAudio == null) {
            _question.newAudio = new bool[2];
        }
        if(_question.mediaSize[1] > 0) {
            if(_question.newAudio[0]){
                StartCoroutine(audioHandler.ToAudioClip(_question.audio));
                // Waits until audioHandler reports a converted clip, then reads it with
                // GetAudioClip.
                yield return new WaitUntil(() => audioHandler.tempAvailable == true);
                questionSound = audioHandler.GetAudioClip();
            }
            else {
                questionSound = WavUtility.ToAudioClip(_question.audio, 1, "questionSound");
            }
            frageSoundButton.SetActive(true);
        } else {
            frageSoundButton.SetActive(false);
        }
        if(_question.mediaSize[2] > 0) {
            answerImage.LoadImage(_question.answerImage);
            DisplayImage(false);
        } else {
            antwortImageDisplay.gameObject.SetActive(false);
        }
        if(_question.mediaSize[3] > 0) {
            if(_question.newAudio[1]){
                StartCoroutine(audioHandler.ToAudioClip(_question.answerAudio));
                yield return new WaitUntil(() => audioHandler.tempAvailable == true);
                answerSound = audioHandler.GetAudioClip();
            }
            else {
                answerSound = WavUtility.ToAudioClip(_question.answerAudio, 1, "answerSound");
            }
            antwortSoundButton.SetActive(true);
        } else {
            antwortSoundButton.SetActive(false);
        }

        // The array is shared, not copied; PickLocation assigns a new array rather than changing
        // this one.
        coords = _question.coords;

        boardPanel.SetActive(false);
        questionEditPanel.SetActive(true);
    }

    /// <summary>
    /// Stops preview audio and writes the panel into the question. It then copies the value and
    /// ready state into the board arrays and the grid button. finished ends true only if every
    /// ready entry is true, and teamModus is true if any slot is a team question.
    /// </summary>
    public void SaveQuestionEdit() {
        audioHandler.Stop();

        SaveQuestion();
        Question _question = questions[currCollum][currRow];

        boardButtonScripts[currCollum][currRow].SetWert(_question.wert);
        board.punkte[currCollum * board.rows + currRow] = _question.wert;

        // A question is not ready when its value is zero or less, or it has no text, image, audio
        // or lineup. The same holds when a Map question lacks an image or coords, or any other
        // type lacks answer text. SaveQuestion applies the same test.
        if(_question.wert <= 0 ||
            (
                string.IsNullOrEmpty(_question.question) && 
                _question.image == null && _question.audio == null && (_question.lineup == null || _question.lineup.Length < 1)
            ) ||
            (
                ((_question.type == QuestionType.Map) && ((_question.image == null) || (_question.coords == null))) ||
                ((_question.type != QuestionType.Map) && string.IsNullOrEmpty(_question.answer))
            )
        ) {
            board.ready[currCollum * board.rows + currRow] = false;
            // One unready question is enough to make the board unfinished, so no loop is needed
            // here.
            board.finished = false;
            boardButtonScripts[currCollum][currRow].SetColor(red);
        }
        else 
        {
            board.ready[currCollum * board.rows + currRow] = true;
            // TrustBuzzer and Teamoji questions count as team questions.
            board.team[currCollum * board.rows + currRow] = _question.type == QuestionType.TrustBuzzer || _question.type == QuestionType.Teamoji;
            boardButtonScripts[currCollum][currRow].SetColor(green);

            board.finished = true;
            board.teamModus = false;
            for(int i = 0; i < board.ready.Length; i++) {
                if(!board.ready[i]) { board.finished = false; }
                if(board.team[i]) { board.teamModus = true; }
            }
        }

        // Clears the preview clips so they do not carry over to the next question opened.
        questionSound = null;
        answerSound = null;

        BoardSaver.SaveBoard(board);

        questionEditPanel.SetActive(false);
        boardPanel.SetActive(true);
    }

    /// <summary>
    /// Copies the editor fields into questions[currCollum][currRow], sets its ready flag by the
    /// same rule as SaveQuestionEdit and saves it. Media bytes are not read here, because the image
    /// and audio handlers write them into the question as soon as they are chosen.
    /// </summary>
    private void SaveQuestion() {
        Question _question = questions[currCollum][currRow];

        _question.categorie = currCollum;
        _question.index = currRow;
        // Taken from the type field, which ChangeQuestionType sets.
        _question.type = type;

        _question.wert = int.Parse(wertInput.text);
        _question.gold = goldToggle.isOn;
        _question.question = frageInput.text;
        _question.answer = antwortInput.text;

        // Lineup entries are copied in list order. For other types the existing array is left
        // alone; ChangeQuestionType sets it to null when leaving Lineup.
        if(_question.type == QuestionType.Lineup) {
            _question.lineup = new string[lineupItems.Count];
            for(int i = 0; i < _question.lineup.Length; i++) {
                _question.lineup[i] = lineupItems[i].lineUpInput.text;
            }
        }
        _question.coords = coords;

        // && binds tighter than ||, so the Map and non-Map tests group the same way as in
        // SaveQuestionEdit.
        if(_question.wert <= 0 || 
            (
                string.IsNullOrEmpty(_question.question) && 
                _question.image == null && _question.audio == null && (_question.lineup == null || _question.lineup.Length < 1)
            ) ||
            (
                (_question.type == QuestionType.Map) && ((_question.image == null) || (_question.coords == null)) ||
                (_question.type != QuestionType.Map) && string.IsNullOrEmpty(_question.answer)
            )
        ) {
            _question.ready = false;
        }
        else 
        {
            _question.ready = true;
        }
        questions[currCollum][currRow] = _question;
        BoardSaver.SaveQuestion(_question);
    }

    /// <summary>
    /// Imports a .BLQ question file into the slot being edited.
    /// </summary>
    public void UploadQuestion() {
        BrowserProperties _props = new BrowserProperties();
        _props.filter = "Question files(*.BLQ)| *.BLQ";
        _props.filterIndex = 0;

        new FileBrowser().OpenFileBrowser(_props, (path) => { LoadQuestion(path); });
    }

    private void LoadQuestion(string _path) {
        loadingScreen.SetActive(true);

        Question _question = BoardSaver.LoadQuestionFromPath(_path);
        if(_question == null) { loadingScreen.SetActive(false); return; }
        // The imported question gets the current slot's column and row, so it is saved there
        // whatever slot it came from.
        _question.categorie = currCollum;
        _question.index = currRow;

        questions[currCollum][currRow] = _question;
        BoardSaver.SaveQuestion(_question);

        // Reopens the editor so every field and media display reflects the imported question.
        StartCoroutine(OpenQuestionEdit(currCollum, currRow));

        loadingScreen.SetActive(false);
    }

    public void DownloadQuestion() {
        BrowserProperties _props = new BrowserProperties();
        _props.filter = "txt files (*.txt)|*.txt|All Files (*.*)|*.*";
        _props.filterIndex = 0;

        new FileBrowser().OpenFolderBrowser(_props, (path) => { SpeicherQuestion(path); });
    }

    /// <summary>
    /// Saves the editor state first, so the exported file matches what is on screen.
    /// </summary>
    private void SpeicherQuestion(string _path) {
        SaveQuestion();

        BoardSaver.SaveQuestionToPath(questions[currCollum][currRow], _path);
    }

    /// <summary>
    /// Applies a type chosen in the dropdown. Switching to Lineup removes the question image and
    /// sound and resets the lineup to one empty entry, while switching away from Lineup drops the
    /// lineup array. Any type other than Map clears the picked location in both the question and
    /// coords.
    /// </summary>
    public void ChangeQuestionType(int _value) {
        type = (QuestionType)_value;

        if(type == QuestionType.Lineup) {
            DeleteImage(true);
            DeleteSound(true);

            for(int i = 0; i < lineupItems.Count; i++) {
                Destroy(lineupItems[i].gameObject);
            }
            lineupItems = new List<LineUpItemScript>();
            AddLineUp();

            normalQuestion.SetActive(false);
            lineupQuestion.SetActive(true);
        } else {
            questions[currCollum][currRow].lineup = null;
            lineupQuestion.SetActive(false);
            normalQuestion.SetActive(true);
        }

        if(type == QuestionType.Map) 
        {
            pickLocation.SetActive(true);
        }
        else 
        {
            questions[currCollum][currRow].coords = null;
            coords = null;
            pickLocation.SetActive(false);
        }
    }

    /// <summary>
    /// The new item's lineupIndex equals its position in lineupItems; the third item gets 2.
    /// </summary>
    public void AddLineUp() {
        GameObject lineupIns =  Instantiate(lineupPrefab, lineupHolder);
        LineUpItemScript item = lineupIns.GetComponent<LineUpItemScript>();
        lineupItems.Add(item);

        lineupItems[lineupItems.Count -1].lineupIndex = lineupItems.Count -1;
    }

    public void AddLineUp(string _name) {
        AddLineUp();
        lineupItems[lineupItems.Count -1].lineUpInput.text = _name;
    }

    /// <summary>
    /// At least one entry is kept. Removing an entry shifts the later ones down, so each
    /// lineupIndex from the removed position on is reset.
    /// </summary>
    public void DeleteLineUp(int _lineUpIndex) {
        if(lineupItems.Count < 2) { return; }

        Destroy(lineupItems[_lineUpIndex].gameObject);
        lineupItems.RemoveAt(_lineUpIndex);

        for(int i = _lineUpIndex; i < lineupItems.Count; i++) {
            lineupItems[i].lineupIndex = i;
        }
    }

    /// <summary>
    /// Shows the insert button on every entry; the next EinfuegenLineUp swaps the remembered entry
    /// with the clicked one.
    /// </summary>
    public void SwitchLineUp(int _lineUpIndex) {
        switchLineUp = _lineUpIndex;

        for(int i = 0; i < lineupItems.Count; i++) {
            lineupItems[i].einfuegenButton.SetActive(true);
        }
    }

    /// <summary>
    /// Reads all entry texts, swaps the two positions and rebuilds the list from scratch. Texts A,
    /// B, C with switchLineUp 0 and target 2 become C, B, A.
    /// </summary>
    public void EinfuegenLineUp(int _lineUpIndex) {
        List<string> _allStrings = new List<string>();
        for(int i = 0; i < lineupItems.Count; i++) {
            _allStrings.Add(lineupItems[i].lineUpInput.text);
            Destroy(lineupItems[i].gameObject);
        }
        lineupItems = new List<LineUpItemScript>();

        string _tempSave = _allStrings[_lineUpIndex];
        _allStrings[_lineUpIndex] = _allStrings[switchLineUp];
        _allStrings[switchLineUp] = _tempSave;

        // Holder children not tracked in lineupItems are destroyed as well before the rebuilt
        // items are added.
        for(int i = 0; i < lineupHolder.childCount; i++) {
            Destroy(lineupHolder.GetChild(i).gameObject);
        }

        for(int i = 0; i < _allStrings.Count; i++) {
            AddLineUp(_allStrings[i]);
        }
    }

    /// <summary>
    /// Needs a question image, meaning mediaSize[0] of at least 1. The image is fitted into 1600 by
    /// 800 with its aspect kept. A 2000x1000 image gets factor 0.8 and shows at 1600x800, while a
    /// 1000x1000 image would be 1600 tall and is shown at 800x800 instead.
    /// </summary>
    public void OpenPickLocation() {
        if(questions[currCollum][currRow].mediaSize[0] < 1) { return; }

        pickLocationPanel.SetActive(true);
        pickLocationImage.texture = questionImage;

        float factor = 1600f / questionImage.width;
        if(questionImage.height * factor <= 800) {
            pickLocationImage.GetComponent<RectTransform>().sizeDelta = new Vector2(1600, questionImage.height * factor);
        } else {
            pickLocationImage.GetComponent<RectTransform>().sizeDelta = new Vector2(questionImage.width * (800f / questionImage.height), 800);
        }
        
        if(coords != null) {
            marker.SetActive(true);

            // Converts stored pixel coords to a local position: scale by displayed size over image
            // size, then add rect.x and rect.y, the rect's left and bottom edges relative to its
            // pivot.
            float markerCoordX = coords[0] * pickLocationImage.rectTransform.rect.width / questionImage.width + pickLocationImage.rectTransform.rect.x;
            float markerCoordY = coords[1] * pickLocationImage.rectTransform.rect.height / questionImage.height + pickLocationImage.rectTransform.rect.y;
            marker.transform.localPosition = new Vector3(markerCoordX, markerCoordY);

        } else {
            marker.SetActive(false);
        }
    }

    /// <summary>
    /// Reverses the mapping in OpenPickLocation. For a 2000-pixel-wide image shown 1600 wide with
    /// rect.x -800, a click at local x 0 gives (0 + 800) * 2000 / 1600 = 1000. The cast truncates
    /// to whole pixels.
    /// </summary>
    public void PickLocation() {
        Vector2 _mousePos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(pickLocationImage.rectTransform, Mouse.current.position.ReadValue(), null, out _mousePos);

        int coordX = (int)((_mousePos.x - pickLocationImage.rectTransform.rect.x) * questionImage.width / pickLocationImage.rectTransform.rect.width);
        int coordY = (int)((_mousePos.y - pickLocationImage.rectTransform.rect.y) * questionImage.height / pickLocationImage.rectTransform.rect.height);

        coords = new int[] { coordX, coordY };

        marker.SetActive(true);
        // The marker goes to the exact click point, not to the truncated pixel.
        marker.transform.localPosition = new Vector3(_mousePos.x, _mousePos.y);
    }

    public void ClosePickLocation() {
        pickLocationPanel.SetActive(false);
    }

    /// <summary>
    /// Shows the question image (_q true) or the answer image fitted into a 400 by 250 box with its
    /// aspect kept. An 800x400 image becomes 400x200, and a 400x800 one becomes 125x250.
    /// </summary>
    private void DisplayImage(bool _q) {
        if(_q)
        {
            frageImageDisplay.gameObject.SetActive(true);
            frageImageDisplay.texture = questionImage;
            float factor = 400f / questionImage.width;
            if(questionImage.height * factor <= 250) {
                frageImageDisplay.GetComponent<RectTransform>().sizeDelta = new Vector2(400, questionImage.height * factor);
            } else {
                frageImageDisplay.GetComponent<RectTransform>().sizeDelta = new Vector2(questionImage.width * (250f / questionImage.height), 250);
            }
        }
        else 
        {
            antwortImageDisplay.gameObject.SetActive(true);
            antwortImageDisplay.texture = answerImage;
            float factor = 400f / answerImage.width;
            if(answerImage.height * factor <= 250) {
                antwortImageDisplay.GetComponent<RectTransform>().sizeDelta = new Vector2(400, answerImage.height * factor);
            } else {
                antwortImageDisplay.GetComponent<RectTransform>().sizeDelta = new Vector2(answerImage.width * (250f / answerImage.height), 250);
            }
        }
    }

    public void PlayAudio(bool _q) {
        // Stops any playing clip so previews do not overlap.
        audioHandler.Stop();

        if(_q)
        {
            audioHandler.PlayMedia(questionSound, -1);
        }
        else 
        {
            audioHandler.PlayMedia(answerSound, -1);
        }
    }

    /// <summary>
    /// Opens a file picker for an image; _q chooses the question image (true) or the answer image.
    /// </summary>
    public void SelectImage(bool _q) {
        BrowserProperties _props = new BrowserProperties();
        _props.filter = "Image files (*.jpg, *.jpeg, *.jpe, *.jfif, *.png) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png";
        _props.filterIndex = 0; 

        new FileBrowser().OpenFileBrowser(_props, (path) => { LoadImage(path, _q); });
    }

    /// <summary>
    /// Reads the file and decodes it into a new texture. Only after that succeeds does it store the
    /// bytes on the question and their length in mediaSize, at 0 for the question and 2 for the
    /// answer. If LoadImage throws, nothing changes.
    /// </summary>
    private void LoadImage(string _path, bool _q) {
        byte[] fileData = File.ReadAllBytes(_path);

        Texture2D _imageText = new Texture2D(1, 1);
        try
        {
            _imageText.LoadImage(fileData);
        } catch { return; }

        if(_q) {
            questionImage = _imageText;
            questions[currCollum][currRow].image =  fileData;
            questions[currCollum][currRow].mediaSize[0] = questions[currCollum][currRow].image.Length;
        } else {
            answerImage = _imageText;
            questions[currCollum][currRow].answerImage =  fileData;
            questions[currCollum][currRow].mediaSize[2] = questions[currCollum][currRow].answerImage.Length;
        }

        DisplayImage(_q);

    }

    /// <summary>
    /// An empty texture replaces the shown one. Clearing the bytes and zeroing mediaSize marks the
    /// image absent for OpenQuestionEdit and OpenPickLocation.
    /// </summary>
    public void DeleteImage(bool _q) {
        if(_q) 
        {
            questionImage = new Texture2D(0, 0);
            questions[currCollum][currRow].image = null;
            questions[currCollum][currRow].mediaSize[0] = 0;
            frageImageDisplay.gameObject.SetActive(false);
        } 
        else 
        {
            answerImage = new Texture2D(0, 0);
            questions[currCollum][currRow].answerImage = null;
            questions[currCollum][currRow].mediaSize[2] = 0;
            antwortImageDisplay.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Picks an mp3 file; loading runs as a coroutine because decoding waits on a web request.
    /// </summary>
    public void SelectAudio(bool _q) {
        BrowserProperties _props = new BrowserProperties();
        _props.filter = "Audio files (*.mp3)| *.mp3";
        _props.filterIndex = 0;

        new FileBrowser().OpenFileBrowser(_props, (path) => { StartCoroutine(LoadAudio(path, _q)); });
    }

    /// <summary>
    /// Keeps the raw file bytes for storage and decodes a playable clip from the same path with
    /// UnityWebRequestMultimedia. On a connection or protocol error it only logs, leaving the
    /// question unchanged. On success it sets the bytes, their length in mediaSize (1 or 3) and the
    /// newAudio flag, so OpenQuestionEdit later converts this audio through audioHandler.
    /// </summary>
    private IEnumerator LoadAudio(string _path, bool _q) {
        byte[] _audioData = File.ReadAllBytes(_path);
        using (var uwr = UnityWebRequestMultimedia.GetAudioClip(_path, AudioType.MPEG))
        {
            yield return uwr.SendWebRequest();
            
            if(uwr.result == UnityWebRequest.Result.ConnectionError || uwr.result == UnityWebRequest.Result.ProtocolError) {
                Debug.Log(uwr.error);
            } else
            {
                AudioClip _clip = DownloadHandlerAudioClip.GetContent(uwr);
                // Questions stored without newAudio get the pair before it is written to.
                if(questions[currCollum][currRow].newAudio == null) {
                    questions[currCollum][currRow].newAudio = new bool[2];
                }

                if(_q) 
                {
                    questionSound = _clip;
                    questions[currCollum][currRow].audio =  _audioData;
                    questions[currCollum][currRow].mediaSize[1] = questions[currCollum][currRow].audio.Length;
                    questions[currCollum][currRow].newAudio[0] = true;
                    frageSoundButton.SetActive(true);
                }
                else 
                {
                    answerSound = _clip;
                    questions[currCollum][currRow].answerAudio =  _audioData;
                    questions[currCollum][currRow].mediaSize[3] = questions[currCollum][currRow].answerAudio.Length;
                    questions[currCollum][currRow].newAudio[1] = true;
                    antwortSoundButton.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Clears the clip, the bytes and the mediaSize entry (1 for the question, 3 for the answer)
    /// and hides the play button.
    /// </summary>
    public void DeleteSound(bool _q) {
        if(_q) 
        {
            questionSound = null;
            questions[currCollum][currRow].audio = null;
            questions[currCollum][currRow].mediaSize[1] = 0;
            frageSoundButton.SetActive(false);
        } 
        else 
        {
            answerSound = null;
            questions[currCollum][currRow].answerAudio = null;
            questions[currCollum][currRow].mediaSize[3] = 0;
            antwortSoundButton.SetActive(false);
        }
    }

    #endregion

    #region Duel Panel
    /// <summary>
    /// Rebuilds the duel list from the board's Duels folder and opens the first duel, or an empty
    /// editor if there is none. Child 0 of duelHolder is kept, so duel item k sits at child k + 1,
    /// which the later duel methods rely on.
    /// </summary>
    public void OpenDuelPanel() {
        for(int i = 1; i < duelHolder.childCount; i++) {
            Destroy(duelHolder.GetChild(i).gameObject);
        }
        // Cleared first so OpenDuel does not save a duel left over from an earlier visit before
        // opening the new one.
        currDuel = null;

        duelCollumDropdown.ClearOptions();

        List<TMP_Dropdown.OptionData> _allOptions = new List<TMP_Dropdown.OptionData>();
        for(int i = 0; i < board.categorieNames.Length; i++) {
            _allOptions.Add(new TMP_Dropdown.OptionData(board.categorieNames[i]));
        }
        duelCollumDropdown.AddOptions(_allOptions);

        string[] _files = Directory.GetFiles(Application.persistentDataPath + $"/Boards/" + board.boardName + "/Duels");
        Array.Sort(_files);
        // Each index equals the position in the sorted file list, and each item is labelled
        // "category: value" from the duel's column and row.
        for(int i = 0; i < _files.Length; i++) {
            DuelItemScript _itemIns = Instantiate(duelPrefab, duelHolder).GetComponent<DuelItemScript>();
            Duel _duel = BoardSaver.LoadDuelFromPath(_files[i]);
            _duel.index = i;
            _itemIns.StartUp(i, board.categorieNames[_duel.collum] + ": " + questions[_duel.collum][_duel.row].wert, null);
        }

        if(_files.Length != 0) {
            Duel _duel = BoardSaver.LoadDuelFromPath(_files[0]);
            OpenDuel(_duel);
        } else {
            ShowNoDuel();
        }

        boardPanel.SetActive(false);
        duelPanel.SetActive(true);
    }

    /// <summary>
    /// Saves the open duel before switching. If the same duel is reopened, the just-saved in-memory
    /// copy replaces the one passed in. It then builds the row options from the values in the
    /// duel's column and fills the column, row, question and answer widgets.
    /// </summary>
    public void OpenDuel(Duel _duel) {
        if(currDuel != null) {
            SaveDuel();
            if(currDuel.index == _duel.index)
                _duel = currDuel;
        }

        // Old answer items are removed, then one item per phrase is added with its position as
        // index.
        for(int i = 0; i < duelAnswerHolder.childCount; i++) {
            Destroy(duelAnswerHolder.GetChild(i).gameObject);
        }

        duelRowDropdown.gameObject.SetActive(true);
        duelRowDropdown.ClearOptions();

        List<TMP_Dropdown.OptionData> _allOptions = new List<TMP_Dropdown.OptionData>();
        for(int i = 0; i < board.rows; i++) {
            _allOptions.Add(new TMP_Dropdown.OptionData(questions[_duel.collum][i].wert.ToString()));
        }
        duelRowDropdown.AddOptions(_allOptions);

        currDuel = _duel;
        duelCollumDropdown.gameObject.SetActive(true);
        // RefreshShownValue after setting value updates the visible caption.
        duelCollumDropdown.value = _duel.collum;
        duelCollumDropdown.RefreshShownValue();
        duelRowDropdown.gameObject.SetActive(true);
        duelRowDropdown.value = _duel.row;
        duelRowDropdown.RefreshShownValue();
        duelQuestionInput.gameObject.SetActive(true);
        duelQuestionInput.text = _duel.question;

        for(int i = 0; i < _duel.phrases.Length; i++) {
            Instantiate(duelAnswerPrefab, duelAnswerHolder).GetComponent<DuelAntwortItemScript>().StartUp(i, _duel.phrases[i]);
        }

        // Download is offered only while a duel is open; ShowNoDuel hides it again.
        duelDownloadButton.SetActive(true);
    }

    public void UploadDuel() {
        BrowserProperties _props = new BrowserProperties();
        _props.filter = "Duel files(*.BLD)| *.BLD";
        _props.filterIndex = 0;

        new FileBrowser().OpenFileBrowser(_props, (path) => { LoadDuel(path); });
    }

    /// <summary>
    /// Imports a .BLD duel as the next one in the list. Its index is the new child count minus the
    /// item itself and the kept first child: with three duels listed, childCount is 5 after adding
    /// and the index is 3. It is then saved and opened.
    /// </summary>
    private void LoadDuel(string _path) {
        loadingScreen.SetActive(true);
        
        Duel _duel = BoardSaver.LoadDuelFromPath(_path);
        if(_duel == null) { loadingScreen.SetActive(false); return; }

        DuelItemScript _itemIns = Instantiate(duelPrefab, duelHolder).GetComponent<DuelItemScript>();
        _duel.index = duelHolder.childCount - 2;
        _itemIns.StartUp(_duel.index, board.categorieNames[_duel.collum] + ": " + questions[_duel.collum][_duel.row].wert, null);
        BoardSaver.SaveDuel(_duel);
        OpenDuel(_duel);

        loadingScreen.SetActive(false);
    }

    public void DownloadDuel() {
        BrowserProperties _props = new BrowserProperties();
        _props.filter = "txt files (*.txt)|*.txt|All Files (*.*)|*.*";
        _props.filterIndex = 0;

        new FileBrowser().OpenFolderBrowser(_props, (path) => { SpeicherDuel(path); });
    }

    /// <summary>
    /// Writes the panel into currDuel first so the exported file matches the screen.
    /// </summary>
    private void SpeicherDuel(string _path) {
        SaveDuel();

        BoardSaver.SaveDuelToPath(currDuel, _path);
    }

    /// <summary>
    /// Hides every duel widget and forgets the open duel, so CloseDuelPanel and OpenDuel skip their
    /// save.
    /// </summary>
    public void ShowNoDuel() {
        currDuel = null;

        duelCollumDropdown.gameObject.SetActive(false);
        duelRowDropdown.gameObject.SetActive(false);
        duelQuestionInput.gameObject.SetActive(false);
        duelDownloadButton.SetActive(false);

        for(int i = 0; i < duelAnswerHolder.childCount; i++) {
            Destroy(duelAnswerHolder.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// A new duel points at column 0, row 0 and has one empty phrase. Its index follows the same
    /// childCount - 2 rule as LoadDuel.
    /// </summary>
    public void AddDuel() {
        DuelItemScript _itemIns = Instantiate(duelPrefab, duelHolder).GetComponent<DuelItemScript>();

        Duel _duel = new Duel();
        _duel.collum = 0;
        _duel.row = 0;
        _duel.phrases = new string[] { "" };

        _duel.index = duelHolder.childCount - 2;
        _itemIns.StartUp(_duel.index, board.categorieNames[_duel.collum] + ": " + questions[_duel.collum][_duel.row].wert, null);
        BoardSaver.SaveDuel(_duel);
        OpenDuel(_duel);
    }

    /// <summary>
    /// Only remembers the position and shows the confirmation.
    /// </summary>
    public void DeleteDuel(int _duelIndex) {
        deleteDuel = _duelIndex;
        deleteDuelObj.SetActive(true);
    }

    public void DeleteDuelNo() {
        deleteDuelObj.SetActive(false);
    }

    /// <summary>
    /// Deletes by position in the sorted file list. The duel's file and list item go, and the
    /// editor is emptied if that duel was open or none was. Each later duel is then saved again
    /// with its index lowered by one and its item renumbered, and finally the last sorted file is
    /// removed. The open duel's index is lowered too, so later saves and label updates reach its
    /// item.
    /// </summary>
    public void DeleteDuelYes() {
        string[] _files = Directory.GetFiles(Application.persistentDataPath + $"/Boards/" + board.boardName + "/Duels");
        Array.Sort(_files);

        File.Delete(_files[deleteDuel]);
        // +1 skips the kept first child. Destroy is deferred, so GetChild(i + 1) below still finds
        // later items at their old positions.
        Destroy(duelHolder.GetChild(deleteDuel + 1).gameObject);
        if(currDuel == null || currDuel.index == deleteDuel) {
            ShowNoDuel();
        }

        for(int i = deleteDuel + 1; i < _files.Length; i++) {
            Duel _duel = BoardSaver.LoadDuelFromPath(_files[i]);

            _duel.index = i - 1;
            duelHolder.GetChild(i + 1).GetComponent<DuelItemScript>().SetIndex(i - 1);
            if(currDuel != null) {
                if(currDuel.index == i) {
                    currDuel.index = i - 1;
                }
            }

            BoardSaver.SaveDuel(_duel);
        }

        File.Delete(_files[_files.Length - 1]);

        deleteDuelObj.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the row options from the new column's values, keeps the current row, then updates
    /// the list label.
    /// </summary>
    public void ChangeDuelCollum(int _collum) {
        if(currDuel == null) { return; }

        duelRowDropdown.ClearOptions();
        List<TMP_Dropdown.OptionData> _allOptions = new List<TMP_Dropdown.OptionData>();
        for(int i = 0; i < board.rows; i++) {
            _allOptions.Add(new TMP_Dropdown.OptionData(questions[_collum][i].wert.ToString()));
        }
        duelRowDropdown.AddOptions(_allOptions);
        // Every column has board.rows questions, so the current row stays in range.
        duelRowDropdown.value = currDuel.row;

        currDuel.collum = _collum;

        // index + 1 skips the kept first child of duelHolder.
        duelHolder.GetChild(currDuel.index + 1).GetComponent<DuelItemScript>().SetName(board.categorieNames[_collum] + ": " + questions[_collum][currDuel.row].wert);
    }

    public void ChangeDuelRow(int _row) {
        if(currDuel == null) { return; }

        currDuel.row = _row;

        duelHolder.GetChild(currDuel.index + 1).GetComponent<DuelItemScript>().SetName(board.categorieNames[currDuel.collum] + ": " + questions[currDuel.collum][_row].wert);
    }

    public void AddDuelAnswer() {
        // After Instantiate the new child is last, so childCount - 1 is its position.
        Instantiate(duelAnswerPrefab, duelAnswerHolder).GetComponent<DuelAntwortItemScript>().StartUp(duelAnswerHolder.childCount - 1, "");
    }

    public void DeleteDuelAnswer(int _answerIndex) {
        // At least one answer stays. Destroy is deferred, so childCount still counts the removed
        // item while each later one is renumbered one lower.
        if(duelAnswerHolder.childCount < 2) { return; }

        Destroy(duelAnswerHolder.GetChild(_answerIndex).gameObject);
        for(int i = _answerIndex + 1; i < duelAnswerHolder.childCount; i++) {
            duelAnswerHolder.GetChild(i).GetComponent<DuelAntwortItemScript>().SetIndex(i - 1);
        }
    }

    /// <summary>
    /// Shows the insert control on every answer; the next EinfuegenDuelAnswer moves the remembered
    /// answer.
    /// </summary>
    public void SwitchDuelAnswer(int _answerIndex) {
        switchAntwort = _answerIndex;

        for(int i = 0; i < duelAnswerHolder.childCount; i++) {
            duelAnswerHolder.GetChild(i).GetComponent<DuelAntwortItemScript>().ShowEinfuegen(true);
        }
    }

    /// <summary>
    /// Moves the answer rather than swapping it: the chosen answer is taken out and placed at the
    /// target position. For A, B, C, D with switchAntwort 3 and target 1, removing at 3 and
    /// inserting at 1 gives A, D, B, C. With switchAntwort 0 and target 2, inserting first gives A,
    /// B, A, C, D, and removing at 0 gives B, A, C, D.
    /// </summary>
    public void EinfuegenDuelAnswer(int _answerIndex) {
        List<string> _allStrings = new List<string>();

        for(int i = 0; i < duelAnswerHolder.childCount; i++) {
            duelAnswerHolder.GetChild(i).GetComponent<DuelAntwortItemScript>().ShowEinfuegen(false);
            _allStrings.Add(duelAnswerHolder.GetChild(i).GetComponent<DuelAntwortItemScript>().GetAntwortInput());
        }

        string _tempString = _allStrings[switchAntwort];
        // The step order keeps the source index valid. A source after the target is removed first;
        // otherwise the insert happens first, at a higher index, so the source position does not
        // shift.
        if(switchAntwort > _answerIndex) {
            _allStrings.RemoveAt(switchAntwort);
            _allStrings.Insert(_answerIndex, _tempString);
        } else {
            _allStrings.Insert(_answerIndex, _tempString);
            _allStrings.RemoveAt(switchAntwort);
        }
       
        // The old items go at the end of the frame; the rebuilt ones are appended after them and
        // numbered from 0.
        for(int i = 0; i < duelAnswerHolder.childCount; i++)
        {
            Destroy(duelAnswerHolder.GetChild(i).gameObject);
        }

        for(int i = 0; i < _allStrings.Count; i++)
        {
            Instantiate(duelAnswerPrefab, duelAnswerHolder).GetComponent<DuelAntwortItemScript>().StartUp(i, _allStrings[i]);
        }
    }

    /// <summary>
    /// Saves the open duel, if any, before returning to the board.
    /// </summary>
    public void CloseDuelPanel() {
        if(currDuel != null) {
            SaveDuel();
        }
        duelPanel.SetActive(false);
        boardPanel.SetActive(true);
    }

    /// <summary>
    /// Needs currDuel to be set. Phrases are read in the answer holder's child order, so that order
    /// becomes the saved order.
    /// </summary>
    public void SaveDuel() {
        currDuel.question = duelQuestionInput.text;
        currDuel.phrases = new string[duelAnswerHolder.childCount];
        for(int i = 0; i < duelAnswerHolder.childCount; i++) {
            currDuel.phrases[i] = duelAnswerHolder.GetChild(i).GetComponent<DuelAntwortItemScript>().GetAntwortInput();
        }

        BoardSaver.SaveDuel(currDuel);
    }

    #endregion

    public void Click(int _info, int clickId = 0) {
    }

    /// <summary>
    /// Takes the first value as column and the second as row, and runs OpenQuestionEdit as a
    /// coroutine because it may wait for audio conversion.
    /// </summary>
    public void Click(int _inf1, int _inf2, int clickId = 0) {
        StartCoroutine(OpenQuestionEdit(_inf1, _inf2));
    }
}
