/*
 * Calls for splash progress, opening a URL connection, and menu actions.
 */
namespace CSPlatform.impl
{
    public interface ISLImpl
    {
		void setSplashMessage(int percent);
		void makeURLConnection( string URL );
		void doMenuAction( int action );
    }
}
