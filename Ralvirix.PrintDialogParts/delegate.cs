namespace Ralvirix.ClientPortal.PrintDialogParts
{
    using Ralvirix.ClientPortal.Workflow;

    /// <summary>2ページ目以降出力に伴い、ページの追加を行うメソッドのデリゲート</summary>
    /// <param name="pageNumber">ページ番号</param>
    /// <returns>ページ追加の成否</returns>
    public delegate bool AddPageEventDelegate(int pageNumber);

    /// <summary>イベントハンドラのデリゲート</summary>
    public delegate void EndJobEventDelegate(JobInfo jobInfo);
    /// <summary>イベントハンドラのデリゲート</summary>
    public delegate void CancelJobEventDelegate();
}
