/*
 * Represents one battlefield section. Awake refreshes the enemy marker prefab, adds a unique ID to
 * the object's name, records every child mesh renderer with its prop settings and makes the
 * alpha-capable ones opaque. Init or Start locates the camera target, and Start grounds it. Enemy
 * positions come from the marker prefab's "Layout<n-1>" child. SetTransparent, SetAlpha and
 * SetOpaque change only props whose BattlefieldPropView allows alpha, while animation events relay
 * completion and play audio, marking the chunk as advanced.
 */
using UnityEngine;
using System.Collections.Generic;
using Poker.Client.GameStates.Test;
using Poker.Client.FX;
using Core;

namespace Poker.Client.GameStates.Battle
{
	//*****************************************************************************************************************
	[RequireComponent(typeof(LightmapPrefab))]
	public class BattlefieldChunkView : MonoBehaviour
	{
		//*************************************************************************************************************
		// Constants
		//*************************************************************************************************************
		public const string LOG_CATEGORY = "Battlefield Chunk View";
				
		//*************************************************************************************************************
		// Inspector Fields
		//*************************************************************************************************************
		public PrefabProxy MarkerProxy;
		
		//*************************************************************************************************************
		// Instance Members
		//*************************************************************************************************************
		private bool scrolled;
		/// <summary>
		/// Set true by either audio animation event; nothing in this class resets it.
		/// </summary>
		public bool HasAdvanced;
		private BattlefieldCameraTarget battlefieldCameraTarget = null;
		public bool DoorsAtEnd;
		/// <summary>
		/// Filled once in Awake.
		/// </summary>
		private List<PropItem> propItems = new List<PropItem>();

		//*************************************************************************************************************
		// Properties
		//*************************************************************************************************************
		public bool HasEnemyUnitMarkers
		{ 
			// True only when a MarkerProxy is assigned.
			get { return MarkerProxy == null ? false : true; }
		}
		
		public List<Transform> GetEnemyUnitMarkers(int count)
		{
			if (MarkerProxy == null)
			{
				Logger.LogWarning(LOG_CATEGORY, "No marker proxy set, unable to yield positions");
				// Returns an empty list rather than null, so callers can always iterate the
				// result.
				return new List<Transform>();
			}

			Transform t = MarkerProxy.PrefabInstance;
			// Layouts are numbered from zero: a count of 3 reads "Layout2", and a count of 0 looks
			// for "Layout-1", which fails. The children are returned in hierarchy order.
			Transform layoutParent = t.FindChild("Layout" + (count-1));
			if (layoutParent == null)
			{
				Logger.LogError(LOG_CATEGORY, "Unable to locate layout : Layout" + (count-1));
				return new List<Transform>();
			}
			
			List<Transform> layoutPositions = new List<Transform>();
			foreach (Transform child in layoutParent)
			{
				layoutPositions.Add(child);
			}
			
			return layoutPositions;
		}

		//*************************************************************************************************************
		public bool Scrolled
		{
			get { return scrolled; }
			set { scrolled = value; }
		}
		
		//*************************************************************************************************************
		public BattlefieldCameraTarget CameraTarget
		{
			get 
			{ 
				// Logs an error and returns null until Init or Start has found a target.
				if (battlefieldCameraTarget == null)
				{
					Logger.LogError(LOG_CATEGORY, "No camera marker found in " + name);
					return null;
				} 
				
				return battlefieldCameraTarget;
			}
		}
		
		//*************************************************************************************************************
		// Events
		//*************************************************************************************************************
		public delegate void AdvanceAnimationCompleteHandler();
		public event AdvanceAnimationCompleteHandler AdvanceAnimationComplete;
		
		//*************************************************************************************************************
		// Methods
		//*************************************************************************************************************
		static int nextId = 0;
		/// <summary>
		/// A missing proxy stops Awake here, so the chunk gets no ID suffix and no prop items, and
		/// the shader and alpha methods change nothing. nextId is shared by all chunks, so the
		/// first one awakened gets "(ID:0)".
		/// </summary>
		public void Awake()
		{
			if (MarkerProxy == null)
			{
				Logger.LogError(LOG_CATEGORY, "Marker Proxy is NULL");
				return;
			}
			// Runs in Awake, before GetEnemyUnitMarkers later reads MarkerProxy.PrefabInstance.
			MarkerProxy.UpdatePrefab();
			name += ("(ID:" + nextId++ + ")");
			MeshRenderer[] renderer = GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer item in renderer)
			{
				// Renderers without a BattlefieldPropView are still recorded, but they report
				// SupportsAlpha false and are skipped everywhere.
				BattlefieldPropView bfPropView = item.gameObject.GetComponent<BattlefieldPropView>();
				propItems.Add(new PropItem(item, bfPropView));
			}
			// Every alpha-capable prop starts with the opaque shader.
			SetOpaque();
		}

		public void Init()
		{
			// Initialize Camera Target
			battlefieldCameraTarget = GetComponentInChildren<BattlefieldCameraTarget>();
		}
		
		//*************************************************************************************************************
		public void Start()
		{
			// Falls back to a lookup when Init was not called first.
			if (battlefieldCameraTarget == null)
			{
				battlefieldCameraTarget = GetComponentInChildren<BattlefieldCameraTarget>();
			}
			
			// With no BattlefieldCameraTarget child this is null, and the next line throws.
			BattlefieldCameraTarget cameraTarget = CameraTarget;
			Transform cameraTargetTransform = cameraTarget.transform;
			Ray r = new Ray(cameraTargetTransform.position, Vector3.down);
			RaycastHit hit = new RaycastHit();
			// Casts 100 units straight down against the BattlefieldGround layer only; with the
			// default GroundOffset of 0.2, a hit at y = 1.5 places the target at y = 1.7. On a
			// miss the target stays where it is.
			if (Physics.Raycast(r, out hit, 100.0f, 1 << LayerMask.NameToLayer("BattlefieldGround")))
			{
				Vector3 pos = hit.point + new Vector3(0.0f, cameraTarget.GroundOffset, 0.0f);
				
				cameraTargetTransform.position = pos;
			}
		}

		public void SetTransparent()
		{
			Shader transparentShader = Shader.Find("Transparent/Diffuse");
			// Shader.Find returns null when the shader is unavailable, and then no prop is
			// changed.
			if (transparentShader == null)
			{
				return;
			}

			foreach (PropItem item in propItems)
			{
				if (!item.SupportsAlpha) continue;
				// Accessing .material gives each renderer its own material instance, so props are
				// changed independently.
				item.MeshRenderer.material.shader = transparentShader;
			}
		}

		public void SetOpaque()
		{
			Shader opaqueShader = Shader.Find("Mobile/Diffuse");
			if (opaqueShader == null)
			{
				return;
			}

			foreach (PropItem item in propItems)
			{
				if (!item.SupportsAlpha) continue;
				item.MeshRenderer.material.shader = opaqueShader;
			}
		}

		public void SetAlpha(float alpha)
		{
			for (int i = 0; i < propItems.Count; i++)
			{
				// Props whose material lacks a _Color property are skipped along with those that
				// do not support alpha.
				if (!propItems[i].SupportsAlpha
					|| !propItems[i].MeshRenderer.material.HasProperty("_Color")) continue;
				Color color = propItems[i].MeshRenderer.material.color;
				color.a = alpha;
				propItems[i].MeshRenderer.material.color = color;
			}
		}

		//*************************************************************************************************************
		public void OnDrawGizmos()
		{
			// Draws a box 2 units wide and 4 tall, resting on the chunk's lowest point, centred on
			// its x position and spanning its full z depth.
			Bounds bounds = GameObjectUtils.GetObjectBounds(this.gameObject);

			const float BOUNDS_X = 2.0f;
			const float BOUNDS_Y = 4.0f;
			Vector3 boundsCenter = transform.position;
			boundsCenter.y = bounds.min.y + BOUNDS_Y/2;
			boundsCenter.z = bounds.center.z;
			Gizmos.color = Color.green;
			Gizmos.DrawWireCube(boundsCenter, new Vector3(BOUNDS_X, BOUNDS_Y, bounds.extents.z * 2));
		}
		
		//*************************************************************************************************************
		public void OnAdvanceAnimationComplete()
		{
			// Relays to AdvanceAnimationComplete listeners and does nothing when there are none.
			if (AdvanceAnimationComplete != null)
			{
				AdvanceAnimationComplete();
			}
		}
		
		//*************************************************************************************************************
		public void AnimationEvent_PlayAudio(string audioId)
		{
			Audio.AudioManager.PlayAudio(audioId);
			// Either audio event marks the chunk as advanced after playing its sound.
			HasAdvanced = true;
		}
		
		//*************************************************************************************************************
		public void AnimationEvent_PlayRandomAudio(string audioGroupId)
		{
			Audio.AudioManager.PlayRandomAudio(audioGroupId);
			HasAdvanced = true;
		}
		
		//*************************************************************************************************************
		public class PropItem
		{
			public MeshRenderer MeshRenderer;
			public BattlefieldPropView BattlefieldPropView;

			public PropItem(MeshRenderer meshRenderer, BattlefieldPropView battlefieldPropView)
			{
				MeshRenderer = meshRenderer;
				BattlefieldPropView = battlefieldPropView;
			}

			public bool SupportsAlpha
			{
				// A prop without a BattlefieldPropView never supports alpha.
				get { return BattlefieldPropView == null ? false : BattlefieldPropView.SupportsAlpha; }
			}
		}
	}
}
