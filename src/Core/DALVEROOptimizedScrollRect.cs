/*
 * A scroll view over a long list that keeps only a window of item views and reuses them. The
 * views are the content's children that are IFRGOptimizedScrollRectItem components, made up to
 * windowSize (no more than the list has items) from itemPrefab when one is set. The window
 * starts at CurrentIndex: cached view i shows list index CurrentIndex + i, wrapping past the
 * end of the list, and each view is handed
 * with its index to onInitializeItem (the owner's initialize method, wired in the prefab); views
 * past the end of a list shorter than the window are hidden and set aside, so CachedItems holds
 * the views in use, and come back when the list grows. CenterScrollerItem moves the window
 * so that an item's row sits in its middle (ForceRecenterIndex rows from the top when set).
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Core
{
	public class DALVEROOptimizedScrollRect : DALVEROScrollRectNew
	{
		[Serializable]
		public class InitializeItemEvent : UnityEvent<IFRGOptimizedScrollRectItem, int, bool>
		{
		}

		public GameObject itemPrefab;
		public int windowSize;
		public InitializeItemEvent onInitializeItem = new InitializeItemEvent();

		private List<IFRGOptimizedScrollRectItem> cachedItems = new List<IFRGOptimizedScrollRectItem>();
		private List<IFRGOptimizedScrollRectItem> spareItems = new List<IFRGOptimizedScrollRectItem>();
		private List<GameObject> createdItems = new List<GameObject>();
		private int itemCount;
		private int currentIndex;
		private int extraCardOffset;
		private int forceRecenterIndex = -1;
		private bool shouldDestroyChildren = true;

		public void Initialize()
		{
			Initialize(itemCount, 0);
		}

		public void Initialize(int count)
		{
			Initialize(count, 0);
		}

		public void Initialize(int count, int startIndex)
		{
			cachedItems.Clear();
			spareItems.Clear();

			if (content != null)
			{
				for (int i = 0; i < content.childCount; i++)
				{
					IFRGOptimizedScrollRectItem item = FindItem(content.GetChild(i).gameObject);

					if (item != null)
					{
						cachedItems.Add(item);
					}
				}

			}

			currentIndex = startIndex;
			UpdateWindow(count, true);
		}

		/// <summary>
		/// Makes views from itemPrefab until the window holds windowSize of them, or as many as
		/// the list has items.
		/// </summary>
		private void MakeViews(int count)
		{
			while (spareItems.Count > 0 && cachedItems.Count < count)
			{
				cachedItems.Add(spareItems[0]);
				spareItems.RemoveAt(0);
			}

			while (content != null && itemPrefab != null && cachedItems.Count < Mathf.Min(windowSize, count))
			{
				GameObject go = ObjectManager.Instantiate(itemPrefab);
				IFRGOptimizedScrollRectItem item = FindItem(go);

				// A prefab without an item component cannot serve as a view.
				if (item == null)
				{
					Logger.LogError("DALVEROOptimizedScrollRect - item prefab " + itemPrefab.name + " has no IFRGOptimizedScrollRectItem");
					Destroy(go);
					break;
				}

				go.transform.SetParent(content, false);
				createdItems.Add(go);
				cachedItems.Add(item);
			}
		}

		public void UpdateWindow()
		{
			UpdateWindow(itemCount, false);
		}

		public void UpdateWindow(int count)
		{
			UpdateWindow(count, false);
		}

		/// <summary>
		/// Shows the list from startIndex on.
		/// </summary>
		public void UpdateWindow(int count, int startIndex)
		{
			currentIndex = startIndex;
			UpdateWindow(count, false);
		}

		public void UpdateWindow(int count, bool reset)
		{
			itemCount = Mathf.Max(0, count);
			currentIndex = itemCount == 0 ? 0 : ((currentIndex % itemCount) + itemCount) % itemCount;
			MakeViews(itemCount);

			while (cachedItems.Count > itemCount)
			{
				IFRGOptimizedScrollRectItem spare = cachedItems[cachedItems.Count - 1];
				cachedItems.RemoveAt(cachedItems.Count - 1);
				spareItems.Insert(0, spare);
				((Component)spare).gameObject.SetActive(false);
			}

			for (int i = 0; i < cachedItems.Count; i++)
			{
				IFRGOptimizedScrollRectItem item = cachedItems[i];
				GameObject go = ((Component)item).gameObject;

				if (!go.activeSelf)
				{
					go.SetActive(true);
				}

				onInitializeItem.Invoke(item, GetIndexFromCachedItemIndex(i), reset);
			}
		}

		public int GetIndexFromCachedItemIndex(int cachedItemIndex)
		{
			return itemCount == 0 ? 0 : (currentIndex + cachedItemIndex) % itemCount;
		}

		/// <summary>
		/// The view now showing list index, or null when it is outside the window.
		/// </summary>
		public IFRGOptimizedScrollRectItem GetCachedItemFromIndex(int index)
		{
			for (int i = 0; i < cachedItems.Count; i++)
			{
				if (GetIndexFromCachedItemIndex(i) == index)
				{
					return cachedItems[i];
				}
			}

			return null;
		}

		public void IncrementIndexWithWrapping()
		{
			currentIndex++;
			UpdateWindow(itemCount, false);
		}

		public void DecrementIndexWithWrapping()
		{
			currentIndex--;
			UpdateWindow(itemCount, false);
		}

		public void CenterScrollerItem(int index)
		{
			CenterScrollerItem(index, 1, 1);
		}

		/// <summary>
		/// Moves the window so the row holding index (itemsPerRow items a row) sits in its middle;
		/// the window's views are then brought up to date by the owner's UpdateWindow.
		/// </summary>
		public void CenterScrollerItem(int index, int itemsPerRow, int rowsPerItem)
		{
			int row = index / Mathf.Max(1, itemsPerRow);
			int rowsBefore = forceRecenterIndex >= 0 ? forceRecenterIndex : cachedItems.Count / 2;
			currentIndex = Mathf.Max(0, row * Mathf.Max(1, rowsPerItem) - rowsBefore - extraCardOffset);
		}

		public void Dispose()
		{
			onInitializeItem.RemoveAllListeners();

			if (shouldDestroyChildren)
			{
				foreach (GameObject go in createdItems)
				{
					Destroy(go);
				}
			}

			createdItems.Clear();
			cachedItems.Clear();
			spareItems.Clear();
		}

		private static IFRGOptimizedScrollRectItem FindItem(GameObject go)
		{
			foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
			{
				IFRGOptimizedScrollRectItem item = behaviour as IFRGOptimizedScrollRectItem;

				if (item != null)
				{
					return item;
				}
			}

			return null;
		}

		public List<IFRGOptimizedScrollRectItem> CachedItems
		{
			get
			{
				return cachedItems;
			}
		}

		public int CurrentIndex
		{
			get
			{
				return currentIndex;
			}
		}

		public int ExtraCardOffset
		{
			get
			{
				return extraCardOffset;
			}
			set
			{
				extraCardOffset = value;
			}
		}

		public int ForceRecenterIndex
		{
			get
			{
				return forceRecenterIndex;
			}
			set
			{
				forceRecenterIndex = value;
			}
		}

		public bool ShouldDestroyChildren
		{
			get
			{
				return shouldDestroyChildren;
			}
			set
			{
				shouldDestroyChildren = value;
			}
		}
	}
}
