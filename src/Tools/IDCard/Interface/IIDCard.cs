/*
 * Card reader contract: ReadCard triggers a read, and outcomes are reported through
 * ReadCardCompleted or OnError.
 */
using System;

namespace DRALETRA.WPFPlatform.Tools.IDCard
{
    public interface IIDCard
    {
        event Action<ReadCardCompletedEventArgs> ReadCardCompleted;

        event Action<string> OnError;
        /// <summary>
        /// 读取身份证
        /// </summary>
        void ReadCard();
    }
}
