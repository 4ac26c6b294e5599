/*
 * Builds a sequence of level items, either parsed from a text asset or generated at random, and
 * hands them out one by one. Create fills the items array and maxDistanceDelta. NextItem walks the
 * array with an iterator and can loop with a growing distance offset. Rewind resets both, and
 * Shuffle re-randomises the existing items in place.
 */
using System;
using System.IO;
using UnityEngine;

public class ItemArrayHandler : MonoBehaviour
{
	/// <summary>
	/// The first three values line up with itemTags; DistanceSign shares the value 3 with
	/// BASEITEMTYPE_COUNT, and ITEMTYPE_COUNT is 6.
	/// </summary>
	public enum itemType
	{Energizer=0, Thrower, Blocker, BASEITEMTYPE_COUNT, DistanceSign=BASEITEMTYPE_COUNT, Highscore, Topscore, ITEMTYPE_COUNT};

	public static string[] itemTags = new string[] {"Energizer","Thrower","Blocker"};
	public static char descriptionSeparator = ',';

	public class Item
	{
		public itemType type;
		public float positionAtDistance;
		public float positionAtHeight;
		public bool isConsumeable;
		public float value;
	}

	const float VALUE_MIN = 0.05f;
	const float VALUE_MAX = 0.2f;
	 
	public GameObject[] itemPrefabs;
	public float maxHeightRange;
	public int defaultItemCount = 20;
	public float maxDistance = 400.0f;

	public bool AutoLoop;
	
	Item[] items;
	float maxDistanceDelta;
	
	float _distanceOffset = 0.0f;
	int iterator;

	/// <summary>
	/// Expects a count line, then one line per item: distance, height, type number, consumable flag
	/// (1 means true) and value. Unparsable lines leave a null slot; a bad header gives an empty
	/// array; a null asset changes nothing.
	/// </summary>
	public void Create(TextAsset levelAsset)
	{
		if (levelAsset!=null)
		{
			int itemCount;
			StringReader reader = new StringReader(levelAsset.text);
			if (int.TryParse(reader.ReadLine(),out itemCount))
			{
				items = new Item[itemCount];
				string thisLine;
				int i = 0;
				for(; i<itemCount; i++)
				{
					thisLine = reader.ReadLine();
					if (thisLine!=null)
					{
						string[] fields = thisLine.Split(descriptionSeparator);
						try
						{
							items[i] = new Item();
							items[i].positionAtDistance = float.Parse(fields[0]);
							items[i].positionAtHeight = float.Parse(fields[1]);
							items[i].type = (itemType)int.Parse(fields[2]);
							items[i].isConsumeable = int.Parse(fields[3])==1;
							items[i].value = float.Parse(fields[4]);
						}
						catch
						{
							items[i] = null;
							Debug.Log("LevelCreation: error parsing level item entry, line #"+(i+1));
						}
					}
					else { Debug.Log("LevelCreation: error in level-description, line #"+(i+1)); }
				}
				Item last = Array.FindLast(items, item => item != null);
				// Average spacing is the last valid item's distance divided by the declared count,
				// e.g. 300 over 20 gives 15.
				maxDistanceDelta = (last != null)? last.positionAtDistance / itemCount : 0;
			}
			else
			{ items = new Item[0]; Debug.Log("LevelCreation: error in level-description header..."); }
		}
	}

	public void Create()
	{
		Create(defaultItemCount);
	}

	public void Create(int count)
	{
		float pos;		// x-position of item
		
		pos = 0.0f;
		iterator = 0;

		// Example: maxDistance 400, count 20 gives 20 per step. Each item lies between pos +
		// VALUE_MAX and pos + maxDistanceDelta, so distances keep increasing.
		maxDistanceDelta = maxDistance / count;
		items = new Item[count];
		
		for(int i=0; i<count; i++)
		{
			items[i] = new Item ();
			// Type is drawn from 0 up to, but excluding, the prefab count.
			items[i].type = (itemType) UnityEngine.Random.Range(0, itemPrefabs.Length);
			items[i].positionAtHeight = UnityEngine.Random.Range(-maxHeightRange, maxHeightRange);
			items[i].positionAtDistance = UnityEngine.Random.Range(pos + VALUE_MAX, pos + maxDistanceDelta);
			items[i].value = UnityEngine.Random.Range(VALUE_MIN, VALUE_MAX);
			pos = items[i].positionAtDistance;
		}
	}

	public static int TYPECOUNT
	{
		get { return (int)itemType.BASEITEMTYPE_COUNT; }
	}

	public int itemCount
	{
		get { return items.Length; }
	}

	public float distanceOffset
	{
		get { return _distanceOffset; }
	}
	
	public void Rewind()
	{
		_distanceOffset = 0.0f;
		iterator = 0;
	}
	
	/// <summary>
	/// Returns items in order, null slots included. With AutoLoop it restarts at index 0 and raises
	/// distanceOffset by the last valid distance plus one spacing, so position plus offset keeps
	/// growing across loops.
	/// </summary>
	public Item NextItem()
	{
		if (iterator<items.Length)
		{
			iterator++;
			return items[iterator-1];
		}
		else if (AutoLoop && items.Length > 0)
		{
			Item last = Array.FindLast(items, item => item != null);
			_distanceOffset += ((last != null)? last.positionAtDistance : 0) + maxDistanceDelta;
			iterator = 0;
			return items[iterator];
		}
		else
			return null;
	}

	public void Shuffle(float balance)
	{
		float pos;		// x-position of item
		
		pos = 0.0f;
		
		for(int i=0; i<items.Length; i++)
		{
			// Unlike Create, types here range over all six values; each following item starts at
			// least 2 units past the previous one.
			items[i].type = (itemType) UnityEngine.Random.Range(0, (int)itemType.ITEMTYPE_COUNT);
			items[i].positionAtHeight = UnityEngine.Random.Range(-maxHeightRange, maxHeightRange);
			items[i].positionAtDistance = UnityEngine.Random.Range(pos, pos + maxDistanceDelta);
			items[i].value = UnityEngine.Random.Range(VALUE_MIN, VALUE_MAX);
			pos = 2.0f + items[i].positionAtDistance;
		}
	}
}
