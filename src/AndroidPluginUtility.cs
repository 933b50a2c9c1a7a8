/*
 * Caches Android Java objects by class name: GetSingletonInstance returns the cached object or
 * calls a static factory method and stores it, while CreateClassObject only wraps the class.
 */
using UnityEngine;
using System.Collections.Generic;

public class AndroidPluginUtility 
{
	private     static  Dictionary<string, AndroidJavaObject>   sSingletonInstances = new Dictionary<string, AndroidJavaObject>();
	
    
	/// <summary>
	/// The cache key is the class name alone, so a later call with a different _methodName returns
	/// the object from the first call.
	/// </summary>
	public static AndroidJavaObject GetSingletonInstance(string _className, string _methodName = "getInstance") 
	{
		AndroidJavaObject _instance = null;
		sSingletonInstances.TryGetValue(_className, out _instance);
		if(null == _instance) 
		{
			AndroidJavaClass _plugin = new AndroidJavaClass(_className);
			if(null != _plugin) 
			{
				_instance = _plugin.CallStatic<AndroidJavaObject>(_methodName);
				// Replaces a null instance cached by an earlier lookup.
				sSingletonInstances[_className] = _instance;
			} 
			else 
			{
				return null;
			}
		}
		return _instance;
	}
	
	public static AndroidJavaClass CreateClassObject(string _className) 
	{
		AndroidJavaClass plugin = new AndroidJavaClass( _className );
		return plugin;	
	}
}
