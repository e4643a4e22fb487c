/**
 * A central ad calling point - developers would write calls to this to display ads.
 */

using library.data;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// Every method except init is empty here; isAdAvailable always returns false.
/// </summary>
public class AdProviderManager : MonoBehaviour
{

    public enum AdType {
        Interstitial,
        RewardVideo,
        Banner}

    public delegate void RewardAdShownCallbackFctn(bool success, string message, object payload = null);

    // singleton instance
    private static AdProviderManager instance = null;

    // Event to fire when reward ad has completed (with info if successful or not)
    protected static RewardAdShownCallbackFctn rewardAdCompleteCallback;

    // Tracking var to remember which reward group we wish to spawn after VC completes
    protected static string _rewardType;

    public AdProviderManager()
    {
    }

    /// <summary>
    /// Built lazily on a new GameObject kept across scene loads; the public constructor is not
    /// meant to be used, since Unity components come from AddComponent.
    /// </summary>
    public static AdProviderManager getInstance()
    {
        if (instance == null)
        {
            instance = new GameObject("AdManager").AddComponent<AdProviderManager>();

            DontDestroyOnLoad(instance);
        }

        return instance;
    }

    /**
     * Initialise the ad provider - with a callback.
     */
    public void init(string publisherId, RewardAdShownCallbackFctn callback)
    {
        // The callback is static, so a later init replaces it for all callers; publisherId is
        // ignored.
        rewardAdCompleteCallback = callback;
    }
    /** 
	 * This function is called when the instance is loaded.
	 */
    public void Awake()
    {
        
    }

    /**
     * This function is called every frame, if the MonoBehaviour is enabled.
     */
    public void Update()
    {
    }

    /**
     * Entry point to calling an ad to show.
     */

    public void showAd(AdType adType, string rewardType=null)
    {
      
    }

    public bool isAdAvailable(AdType adType)
    {
        return false;
    }

    /**
     * Allow access to the test suite for testing ad interactions.
     */
    public void ShowTestSuite()
    {
		
    }

}
