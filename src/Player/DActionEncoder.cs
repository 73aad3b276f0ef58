/*
 * Abstract export encoder contract: Start exports the input files into one output file, and Cancel
 * stops the export.
 */
using System.Windows.Threading;

namespace DAction360D.Player
{
    public abstract class DActionEncoder
    {
        public abstract int Start(DispatcherObject dispatcherObject, DActionEncoderCallback callback, string[] inFilePaths, string outFilePath, int gamma, float rotateAngle, uint frameWidth, uint frameHeight);
        public abstract bool Cancel();
    }
}
