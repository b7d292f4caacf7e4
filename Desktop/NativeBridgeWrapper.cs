/*
 * Forwards script-side calls to a NativeBridge held in Instance. Once Instance is null, each call
 * is logged and dropped; the message call logs its operation name, decoded from the code.
 */
namespace Desktop
{
	internal class NativeBridgeWrapper
	{
		internal NativeBridge Instance { get; set; }

		public void jsInitialized()
		{
			if (Instance == null)
			{
				Logging.Info("Dropping jsInitialized(), bridge is destroyed.");
				return;
			}
			Instance.jsInitialized();
		}
		
		public void handleMessagePbLiteWithCode(string pblite, int code)
		{
			if (Instance == null)
			{
				Logging.Info("Dropping handleMessagePbLiteWithCode(" +
					NativeBridge.FromJsOpName(code) + "), bridge is destroyed.");
				return;
			}
			Instance.handleMessagePbLiteWithCode(pblite, code);
		}
	}
}
