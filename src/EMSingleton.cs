/*
 * Keeps one shared component of type T: the accessor returns the cached one, else one found in the
 * scene, else a new GameObject hosting T after calling Init; Awake registers the first one.
 */
using System;
using UnityEngine;

[Serializable]
public class EMSingleton<T> : MonoBehaviour
	where T : EMSingleton<T>
{
	static T m_Instance;

	public static T instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = FindObjectOfType(typeof(T)) as T;
				if (m_Instance == null)
				{
					GameObject go = new GameObject("EMMotionManager", typeof(T));
					m_Instance = go.GetComponent<T>();
					m_Instance.Init();
				}
			}
			return m_Instance;
		}
	}

	void Awake()
	{
		if (m_Instance == null)
			m_Instance = this as T;
	}

	public virtual void Init() { }

	void OnApplicationQuit()
	{
		if (GeneralData.quit == false)
		{
			return;
		}
		m_Instance = null;
	}
}
