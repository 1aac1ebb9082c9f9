using System;
using System.Collections;
using Game.Timer;
using UnityEngine;

// 声音管理: 这里不出声, 只记住在放什么; 语音(没有音频)按占位长度说完
public static class SoundManager
{
    const float VOICE_SECONDS = 1f; // 占位语音的长度

    public static bool isSfxOn = true;
    public static bool isClassic;
    public static Action onClassicChanged;

    public static string bgm { get; private set; }
    public static string talking { get; private set; }

    public static void PlayBGM(string name, float fadeTime = 0f, float delay = 0f, bool loop = false)
    {
        bgm = name;
    }

    public static void StopBGM(float fadeTime)
    {
        bgm = null;
    }

    public static void PlaySFX(string name)
    {
    }

    public static void Speak(string key)
    {
        talking = key;
        MonoSingleton<TimeTrigger>.Instance.StartCoroutine(TalkOver(key));
    }

    private static IEnumerator TalkOver(string key)
    {
        yield return new WaitForSeconds(VOICE_SECONDS);
        if (talking == key)
        {
            talking = null;
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.VOICE_SOUND_OVER, key);
        }
    }

    public static void StopTalking()
    {
        talking = null;
    }
}
