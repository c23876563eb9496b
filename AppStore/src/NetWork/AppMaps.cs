namespace AppStore.NetWork
{
    public static class AppMaps
    {
        /// <returns>the server's setting of that number, or null</returns>
        public static ConfigNoRes GetConfig(string configNo)
        {
            return NetWorks.CreateTheNetTask<ConfigNoRes>("/config/get", NetWorks.ToJson(new ConfigNoReq { configNo = configNo }));
        }
    }
}
