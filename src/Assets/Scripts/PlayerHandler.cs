/*
 * Shows one item per player, or per team in team mode, with name, points, answer text and a buzzer
 * colour. SetUp makes the items once the board has arrived; the other methods address them by
 * item, turning player ids into items through GetItem. Estimate answers for the current question
 * are kept per item and cleared by ResetForNewQuestion.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerHandler : MonoBehaviour
{
    [SerializeField] private GameHandler gameHandler;
    [SerializeField] private GameObject playerItemPrefab;
    [SerializeField] private Transform playerItemHolder;

    private List<Image> buzzerImgs = new List<Image>();
    private List<TMP_Text> punkteTexts = new List<TMP_Text>();
    private List<TMP_Text> antwortTexts = new List<TMP_Text>();
    private string[] schaetzAntworten;

    public void SetUp()
    {
        for (int i = 0; i < GetAnzahlItems(); i++)
        {
            Transform item = Instantiate(playerItemPrefab, playerItemHolder).transform;
            // Children 0, 1 and 2 of the item are the name, points and answer texts; the item's
            // own Image is the buzzer light.
            item.GetChild(0).GetComponent<TMP_Text>().text = (gameHandler.IsTeamMode() ? "Team " : "Player ") + (i + 1);
            buzzerImgs.Add(item.GetComponent<Image>());
            punkteTexts.Add(item.GetChild(1).GetComponent<TMP_Text>());
            antwortTexts.Add(item.GetChild(2).GetComponent<TMP_Text>());
            punkteTexts[i].text = "0";
        }

        // Starts with the answer texts hidden and every buzzer in the deactivated colour.
        ResetForNewQuestion(QuestionType.Buzzer);
        DeactivateBuzzer();
    }

    public int GetAnzahlItems()
    {
        // Team mode halves the player count, so 4 players make 2 teams.
        return gameHandler.IsTeamMode() ? gameHandler.GetPlayerAnzahl() / 2 : gameHandler.GetPlayerAnzahl();
    }

    private int GetItem(int _playerId)
    {
        return gameHandler.IsTeamMode() ? _playerId / 2 : _playerId;
    }

    public void ResetForNewQuestion(QuestionType _type)
    {
        schaetzAntworten = new string[GetAnzahlItems()];
        for (int i = 0; i < GetAnzahlItems(); i++)
        {
            antwortTexts[i].text = "";
            // Answer texts are shown only for Guess and Map, the estimating types.
            antwortTexts[i].gameObject.SetActive(_type == QuestionType.Guess || _type == QuestionType.Map);
        }
    }

    public void QuestionActive(QuestionType _type)
    {
        // Guess and Map have no buzzer, so the colours stay as they are.
        if (_type == QuestionType.Guess || _type == QuestionType.Map)
        {
            return;
        }

        for (int i = 0; i < GetAnzahlItems(); i++)
        {
            buzzerImgs[i].color = gameHandler.GetBuzzerReadyColor();
        }
    }

    public void PlayerBuzzered(int _playerId)
    {
        for (int i = 0; i < GetAnzahlItems(); i++)
        {
            // The pressing player's item gets the pressed colour, and every other item gets the
            // deactivated one.
            buzzerImgs[i].color = i == GetItem(_playerId) ? gameHandler.GetBuzzerPressedColor() : gameHandler.GetBuzzerDeactiveColor();
        }
    }

    public void LockPlayerBuzzer(int _playerId, bool _locked)
    {
        buzzerImgs[GetItem(_playerId)].color = _locked ? gameHandler.GetBuzzerDeactiveColor() : gameHandler.GetBuzzerReadyColor();
    }

    public void DeactivateBuzzer()
    {
        for (int i = 0; i < GetAnzahlItems(); i++)
        {
            buzzerImgs[i].color = gameHandler.GetBuzzerDeactiveColor();
        }
    }

    public void SetSchaetzAntwortPlayer(int _playerId, string _antwort)
    {
        // In team mode both teammates write the same slot, so the later answer replaces the
        // earlier one.
        schaetzAntworten[GetItem(_playerId)] = _antwort;
        SetSchaetzAntwortItem(GetItem(_playerId), _antwort);
    }

    public void SetSchaetzAntwortItem(int _item, string _text)
    {
        // Changes only the shown text, not the stored answer.
        antwortTexts[_item].text = _text;
    }

    public string GetSchaetzAntwort(int _item)
    {
        return schaetzAntworten[_item];
    }

    public void SetPunkte(int _item, int _punkte)
    {
        punkteTexts[_item].text = _punkte.ToString();
    }
}
