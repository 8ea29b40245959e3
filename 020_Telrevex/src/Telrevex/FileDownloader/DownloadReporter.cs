namespace Telrevex.FileDownloader
{

	/// <summary>
	/// DownloadReporter provides the functionality to call back to the delegate
	/// </summary>
	public class DownloadReporter
	{
		/// <summary>
		/// This variable stores a reference to the delegate function inside the object.
		/// </summary>
		protected downloadingDelegate progressDel = null;

		/// <summary>
		/// Default class constructor
		/// </summary>
		public DownloadReporter(){}

		/// <summary>
		/// Call-back method
		/// </summary>
		protected void ReturnDownloadedSize(long size){
			//call back
			if(progressDel != null){
				// The callback runs on the downloading thread between reads, so a slow callback
				// slows the transfer.
				progressDel(size);
			}
		}	
	}
}
