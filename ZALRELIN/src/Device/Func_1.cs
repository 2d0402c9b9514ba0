using System;

namespace ZALRELIN.Device {
    /// <summary>
    /// 封装一个方法，该方法不具有参数，但却返回 TResult 参数指定的类型的值。
    /// </summary>
    /// <typeparam name="TResult">
    /// 此委托封装的方法的返回值类型。
    /// </typeparam>
    /// <returns>
    /// TResult 参数所表示的类型。
    /// </returns>
    public delegate TResult Func<out TResult> ();
}
