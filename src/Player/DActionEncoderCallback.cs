/*
 * Implemented by a DActionEncoder's caller to receive progress reports and a final success flag.
 */
using DAction360D.Player;
namespace DAction360D.Player
{
	public interface DActionEncoderCallback
	{
		void DActionEncoderCallbackProgress(DActionEncoder encoder, float progress);

		void DActionEncoderCallbackResult(DActionEncoder encoder, bool success);
	}
}
