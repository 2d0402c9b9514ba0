using System;
using System.IO;
using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    public interface IClearUpManager
    {
    }

    public interface IWipeManager
    {
    }

    public interface IPhotoDB
    {
        void ReadPhotoThumbData(int id, Stream stream, int height, int width, ISEProgress progress);

        void ReadSrcPhotoData(int id, Stream stream, ISEProgress progress);
    }
}
