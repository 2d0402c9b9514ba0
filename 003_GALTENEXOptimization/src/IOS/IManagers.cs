using System;
using System.Collections;
using System.IO;
using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    public interface IClearUpManager
    {
        ISEAsyncTask Delete(ClearUpType type, ICollection deletingList, SESyncCompletedHandler callback, object userState);

        ISEAsyncTask ClearAll(ClearUpType type, SESyncCompletedHandler callback, object userState);

        ISEAsyncTask Restore(SESyncCompletedHandler callback, object userState);

        void ReportWipeType(ClearUpType totalType, WipeSomeCategory totalCategory);

        ClearUpType TotalType { get; }
    }

    public interface IWipeManager
    {
        ISEAsyncTask FullWipe(WipeCategory category, SESyncCompletedHandler callback, WipeStepChangedEventHandler stepChanged, object state);

        ISEAsyncTask PartWipe(WipeSomeCategory somecategory, SESyncCompletedHandler callback, WipeStepChangedEventHandler stepChanged, object state, bool isNoData);
    }

    public interface IPhotoDB
    {
        void ReadPhotoThumbData(int id, Stream stream, int height, int width, ISEProgress progress);

        void ReadSrcPhotoData(int id, Stream stream, ISEProgress progress);
    }
}
