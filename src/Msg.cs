/*
 * Scan-summary format: {0} files scanned, {1} time taken, {2} suspicious count.
 */
namespace ServerWatcher
{
    public class Msg
    {
        public const string KillingDoneMsg = "查杀完成，共扫描文件：{0} 个，可疑文件：{2}个，花费时间：{1}";
    }
}
