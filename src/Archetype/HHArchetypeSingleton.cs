/*
 * Generic singleton base that hides its GameObject from the hierarchy and inspector on awake, and
 * calls the overridable ClearArchetypes hook whenever a newly loaded scene's name contains
 * "FrontEnd", ignoring case.
 */
using UnityEngine;

using Telnolor.Core;

namespace Telnolor.HiddenHeart.Archetype
{
    public class HHArchetypeSingleton<T> : NxSingleton<T> where T : MonoBehaviour 
    {
        protected override void OnAwake()
        {
            this.gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }
        
        protected virtual void ClearArchetypes() { }
        
        void OnLevelWasLoaded(int level)
        {
            if(Application.loadedLevelName.IndexOf("FrontEnd", 0, System.StringComparison.CurrentCultureIgnoreCase) != -1)
            {
                ClearArchetypes();
            }
        }
    }
}
