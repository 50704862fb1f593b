// Stand-in for the Firebase analytics SDK (an outside service, not its code): the dependency
// check reports Available and each event is logged with its parameter.
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public static class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name) => Debug.Log("Analytics " + name);
        public static void LogEvent(string name, string parameterName, string parameterValue) =>
            Debug.Log("Analytics " + name + " " + parameterName + "=" + parameterValue);
    }
}
