/*
 * Names the states a task can be in. Idel is 0, so it is the default value.
 */
namespace TelneTor.MsgManager
{
    public enum TheTaskState
    {
        Idel,
        CountFile,
        TranceFile,
        CountSys,
        TranceSys,
        WaitingSysSet,   //手动让用户设置屏幕的导航方式
        DealApp,
        TaskSuc,
        TaskBreak,       //有部分内容迁移缺失，但保证了联系
        TaskCancel
    }
}
