namespace SoftRepairTool {
    /// <summary>
    /// 显示下载进度的百分比
    /// </summary>
    public delegate void TShowPercent(int nPercent);

    /// <summary>
    /// 下载完成
    /// </summary>
    public delegate void TComplete(object sender);

    /// <summary>
    /// 输出提示信息
    /// </summary>
    public delegate void TOutInfo(string strInfo);
}
