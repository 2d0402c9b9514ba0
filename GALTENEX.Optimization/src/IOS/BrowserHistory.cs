using System.Collections.Generic;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// A page of the Safari history, known by its address.
    /// </summary>
    public class BrowserHistory : IBrowserHistory
    {
        public string Url { get; set; }
    }

    public class BrowserHistoryList : List<IBrowserHistory>
    {
    }
}
