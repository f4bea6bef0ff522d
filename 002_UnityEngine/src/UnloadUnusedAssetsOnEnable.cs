/*
 * Calls Resources.UnloadUnusedAssets whenever Space is pressed, checked every frame.
 */
using UnityEngine;

public class UnloadUnusedAssetsOnEnable : MonoBehaviour
{
	void Start()
	{
			
	}

	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Space))
		{
			Resources.UnloadUnusedAssets();
		}
	}
}
