/*
 * Plays short sound effects from a single AudioSource that survives scene loads. Each method puts
 * a clip from a fixed index of soundPlayList on the source and plays it, which cuts off whatever
 * the source was playing.
 */
using System.Collections.Generic;
using UnityEngine;

public class HandleSound : MonoBehaviour
{
    /// <summary>
    /// The list order is fixed by the methods below. Index 1 is the button sound, index 4 the hint
    /// and index 7 onward the win variants, so at least eight clips are required.
    /// </summary>
    public AudioClip[] soundPlayList;
    public Dictionary<string, AudioClip> soundPlay;

    void Start()
    {
        // The object survives scene changes, so GameSceneHelp can still find it by tag after
        // LoadScene.
        DontDestroyOnLoad(gameObject);
    }

    /** 对应载入的声音文件 */
    public void Sound_Btn()
    {
        // GetComponent is looked up on every call, and the object must carry an AudioSource.
        GetComponent<AudioSource>().clip = soundPlayList[1];
        GetComponent<AudioSource>().Play();
    }



    public void Sound_MoveBoat()
    {
        GetComponent<AudioSource>().clip = soundPlayList[0];
        GetComponent<AudioSource>().Play();
    }

    public void Sound_SelctBoat()
    {
        GetComponent<AudioSource>().clip = soundPlayList[5];
        GetComponent<AudioSource>().Play();
    }

    public void Sound_NotSelect()
    {
        GetComponent<AudioSource>().clip = soundPlayList[2];
        GetComponent<AudioSource>().Play();
    }

    public void Sound_WinGame()
    {
        GetComponent<AudioSource>().clip = soundPlayList[3];
        GetComponent<AudioSource>().Play();
    }

    public void Sound_Hint()
    {
        GetComponent<AudioSource>().clip = soundPlayList[4];
        GetComponent<AudioSource>().Play();
    }

    public void Sound_Jump()
    {
        GetComponent<AudioSource>().clip = soundPlayList[6];
        GetComponent<AudioSource>().Play();
    }

    public void Sound_PlayWin(int winTag)
    {
        // winTag is an offset from index 7, so winTag 2 plays soundPlayList[9]. An index past the
        // end throws.
        GetComponent<AudioSource>().clip = soundPlayList[7+winTag];
        GetComponent<AudioSource>().Play();
    }
}
