using System;

namespace ZALRELIN.Device {
    /// <summary>
    /// 封装一个具有 2 个参数并返回 TResult 参数指定的类型值的方法。
    /// </summary>
    /// <typeparam name="T1">
    /// 此委托封装的方法的第一个参数的类型。
    /// </typeparam>
    /// <typeparam name="T2">
    /// 此委托封装的方法的第二个参数的类型。
    /// </typeparam>
    /// <typeparam name="TResult">
    /// 此委托封装的方法的返回值类型。
    /// </typeparam>
    /// <param name="arg1">
    /// 此委托封装的方法的第一个参数。
    /// </param>
    /// <param name="arg2">
    /// 此委托封装的方法的第二个参数
    /// </param>
    /// <returns>
    /// TResult 参数所表示的类型。
    /// </returns>
    public delegate TResult Func<in T1, in T2, out TResult> (T1 arg1, T2 arg2);
}
