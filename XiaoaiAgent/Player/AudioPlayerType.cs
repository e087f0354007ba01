/*
 * Names the two audio player kinds, numbered from 1 so WakeupPlayer is 2, and the playback states,
 * including TTS begin and end.
 */
namespace XiaoaiAgent.Player
{
    //音频管理类型
    public enum AudioPlayerType
    {
        MediaPlayer = 1,//一般音频播放，播放媒体文件等
        WakeupPlayer,//唤醒音播放
    }
    // 播放状态
    public enum AudioPlayState
    {
        None,
        Opening,
        Buffering,
        Playing,
        Paused,
        TtsBegin,
        TtsEnd,
    }
}
