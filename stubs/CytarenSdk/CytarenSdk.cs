// Stand-in for the publisher's CytarenSdk (a rewarded-video ad service): it answers that no video was watched.
// Only a test's own call (TestRewardNextVideo) makes it report one.
using System;

public static class CytarenSdk
{
    private static bool _rewardNext;

    public static void PlayVideo(Action onRewarded)
    {
        if (_rewardNext)
        {
            _rewardNext = false;
            onRewarded();
        }
    }

    public static void TestRewardNextVideo()
    {
        _rewardNext = true;
    }
}
