/*
 * Shows the end-of-level panel. On Start it plays the win sound, and the caller passes the move
 * counts through UpdateGameEndInfo, which reveals hearts with staggered particles and counts up a
 * moves label. The buttons either go home or ask an ancestor, through SendMessageUpwards, to
 * replay or load the next level, and then destroy this panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameEndLayer : MonoBehaviour
{
    public GameObject[] gameHeartWin;
    public GameObject gameBestStep;
    public GameObject gameUserMoves;

    // Use this for initialization
    void Start()
    {
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_WinGame();
    }

    public void UpdateGameEndInfo(int UserMoves, int GameBest)
    {
        gameUserMoves.GetComponent<Text>().text = "Best: " + GameBest;

        for (int i = 0; i < 3; i++)
        {
            GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_PlayWin(i);

            GameObject gameParticel = gameHeartWin[i].transform.Find("Particle System").gameObject;

            // Each heart's particle starts 0.5 s after the one before it. The first heart always
            // appears, because the break test runs after its coroutine has started.
            StartCoroutine(ShowLoveStar(gameParticel, i * 0.5f));
            // Three hearts need moves within best+0, two within best+2, one always; e.g. best 5
            // with 7 moves gives two hearts.
            if (UserMoves > GameBest + (1 - i) * 2)
            {
                break;
            }
        }
        // Starts one coroutine per move, each 0.15 s later than the last, so the label counts
        // 1..UserMoves. For example, 4 moves finish counting after 0.45 s.
        for (int i = 0; i < UserMoves; i++)
        {
            StartCoroutine(ShowMoveMunber(i));
        }
    }



    public void BtnClick_Home()
    {
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
        SceneManager.LoadScene("HomeScene");
    }

    public void BtnClick_Replay()
    {
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
        SendMessageUpwards("EndPlayReplayGame");
        Destroy(gameObject);
    }

    public void BtnClick_Next()
    {
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
        SendMessageUpwards("EndPlayNextGame");
        Destroy(gameObject);
    }

    IEnumerator ShowMoveMunber(int showValue)
    {
        yield return new WaitForSeconds(showValue * 0.15f);
        gameBestStep.GetComponent<Text>().text = "Moves: " + (showValue + 1);
    }

    IEnumerator ShowLoveStar(GameObject particleObj, float WaitTime)
    {
        yield return new WaitForSeconds(WaitTime);
        particleObj.transform.parent.gameObject.SetActive(true);
        ParticleSystem particle = particleObj.GetComponent<ParticleSystem>();
        particle.Play();
    }
}
