using System.Runtime.InteropServices;

namespace LocationSelectorCtrl
{
    /// <summary>
    /// Handed to the map page as the browser's ObjectForScripting: the page's script calls these
    /// methods through window.external, and each forwards to the control.
    /// </summary>
    [ComVisible(true)]
    public class ScriptableClass
    {
        private readonly LocationControl m_control;

        public ScriptableClass(LocationControl control)
        {
            m_control = control;
        }

        public void initMapData()
        {
            m_control.initMapData();
        }

        public void handleJavascript_SetNewAddress(string name)
        {
            m_control.handleJavascript_SetNewAddress(name);
        }

        public void handleJavascript_SetNewLocation(double lat, double lng)
        {
            m_control.handleJavascript_SetNewLocation(lat, lng);
        }

        public void handleJavascript_SelectStation(int index)
        {
            m_control.handleJavascript_SelectStation(index);
        }

        public void handleJavascript_FindClosestStations(double lat, double lng)
        {
            m_control.handleJavascript_FindClosestStations(lat, lng);
        }
    }
}
