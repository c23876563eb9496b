using System.Collections.Generic;
using AppStore.Apps;

namespace AppStore.NetWork
{
    public static class AppUtils
    {
        /// <summary>
        /// Looks the names up in the store and asks the download address of each hit; null when
        /// the store can't be reached (reported to PlugManager as a network error).
        /// </summary>
        public static List<AppInfo> SearchAppBy(string[] names)
        {
            var hits = NetWorks.CreateTheNetTask<List<AppSearchRes>>("/app/search", NetWorks.ToJson(new AppSearchReq { packageNames = names }));
            if (hits == null)
            {
                PlugManager.GetInstance().SetNetError(true, false);
                return null;
            }
            var list = new List<AppInfo>();
            foreach (AppSearchRes hit in hits)
            {
                var download = NetWorks.CreateTheNetTask<AppDownloadRes>("/app/download", NetWorks.ToJson(new AppDownloadReq { appId = hit.appId }));
                list.Add(new AppInfo
                {
                    appName = hit.appName,
                    size = hit.size,
                    downloadUrl = download?.downloadUrl,
                    fileName = download?.fileName,
                });
            }
            return list;
        }

        /// <returns>the newer version, or null when there is none</returns>
        public static CheckUpRes CheckUpgrade(string versionName, string softName, string softChannel)
        {
            var res = NetWorks.CreateTheNetTask<CheckUpRes>("/soft/checkUpgrade", NetWorks.ToJson(new CheckUpReq { versionName = versionName, softName = softName, softChannel = softChannel }));
            return string.IsNullOrEmpty(res?.downloadUrl) ? null : res;
        }
    }
}
