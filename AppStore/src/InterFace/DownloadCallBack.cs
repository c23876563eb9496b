namespace AppStore.InterFace
{
    /// <summary>
    /// Progress of the install queue: the app, overall percent, the app's download percent, bytes
    /// of the last tick, bytes done, bytes in all, state (0 waiting, 1 downloading, 3 installing,
    /// 4 installed, 6 failed) and error code (1 network, 2 not found, 3 install failed, 5 stopped).
    /// </summary>
    public delegate void DownloadCallBack(string name, int process, int downPro, long piece, long size, long total, int state, int errorCode);

    /// <summary>
    /// Progress of one app's download and install, tagged with its name.
    /// </summary>
    public delegate void AppTaskCallBack(string tag, int process, int state, int errCode, long piece);
}
