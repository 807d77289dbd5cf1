/*
 * Plays clips on one audio source, optionally cut off after a set time. It also turns MP3 bytes
 * into a clip by writing them to a temporary file and loading that through a web request. The
 * caller starts the ToAudioClip coroutine, waits for tempAvailable, then takes the clip with
 * GetAudioClip, which lowers the flag again.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class AudioHandler : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip buzzerSound;

    public bool tempAvailable;
    private AudioClip tempClip;
    private Coroutine stopTimer;

    public void Stop()
    {
        if (stopTimer != null)
        {
            // Cancels a pending cutoff from an earlier PlayMedia so that it cannot stop the new
            // clip.
            StopCoroutine(stopTimer);
        }
        audioSource.Stop();
    }

    public void PlayMedia(AudioClip _clip, float _length)
    {
        Stop();
        audioSource.clip = _clip;
        audioSource.Play();

        // A negative length plays the clip to its end.
        if (_length >= 0)
        {
            stopTimer = StartCoroutine(StopAfter(_length));
        }
    }

    IEnumerator StopAfter(float _length)
    {
        yield return new WaitForSeconds(_length);
        audioSource.Stop();
    }

    public void PlayBuzzerSound()
    {
        audioSource.PlayOneShot(buzzerSound);
    }

    public IEnumerator ToAudioClip(byte[] _bytes)
    {
        string _path = Application.persistentDataPath + "/temp.mp3";
        File.WriteAllBytes(_path, _bytes);

        using (var uwr = UnityWebRequestMultimedia.GetAudioClip("file://" + _path, AudioType.MPEG))
        {
            yield return uwr.SendWebRequest();

            // On failure the clip is null, but tempAvailable is still raised, so a waiting caller
            // finishes and gets null.
            if (uwr.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(uwr.error);
                tempClip = null;
            }
            else
            {
                tempClip = DownloadHandlerAudioClip.GetContent(uwr);
            }
        }

        tempAvailable = true;
    }

    public AudioClip GetAudioClip()
    {
        tempAvailable = false;
        return tempClip;
    }
}
