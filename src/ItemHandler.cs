using UnityEngine;

public class ItemHandler : MonoBehaviour
{ 
	public ItemHandler()
	{
	}
}
