// Plain stand-in for the native "rate us" dialog (MobileNativeRateUs, global namespace): Start
// prints the prompt and answers through OnComplete on a later frame with RateHost.Answer.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum MNDialogResult
{
    CLOSED,
    YES,
    NO,
    RATED,
    REMIND,
    DECLINED
}

public class MobileNativeRateUs
{
    readonly string title;
    readonly string message;
    string appleId;
    string androidAppUrl;

    public Action<MNDialogResult> OnComplete = delegate { };

    public MobileNativeRateUs(string title, string message)
    {
        this.title = title;
        this.message = message;
    }

    public void SetAppleId(string id)
    {
        appleId = id;
    }

    public void SetAndroidAppUrl(string url)
    {
        androidAppUrl = url;
    }

    public void Start()
    {
        RateHost.prompts.Add(title + "|" + message);
        System.Console.WriteLine("Rate dialog: \"{0}\" - \"{1}\" (android: {2}, apple: {3})", title, message, androidAppUrl, appleId);
        MNDialogResult answer = RateHost.Answer;
        ServiceQueue.Later(() => OnComplete?.Invoke(answer));
    }
}

// Host/test side of the rating dialog stand-in (not part of the real library): the answer the
// next dialogs give (default REMIND, "later") and every prompt shown as "title|message".
public static class RateHost
{
    internal static readonly List<string> prompts = new List<string>();

    static RateHost()
    {
        EngineHost.ResetHook += () =>
        {
            prompts.Clear();
            Answer = MNDialogResult.REMIND;
        };
    }

    public static MNDialogResult Answer { get; set; } = MNDialogResult.REMIND;

    public static IReadOnlyList<string> Prompts => prompts;
}
