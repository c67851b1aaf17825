/*
 * Keeps a pool of Spine afterimage renderers. Start builds a hidden template GameObject carrying
 * HHSkeletonAfterimageRenderer, MeshRenderer and MeshFilter, and creates a pool of ten from it.
 * SpawnAfterimage takes an element, initializes it from a source SkeletonRenderer with color and
 * fade settings, and places it at the source. The element reports completion through
 * OnSystemFinished, which detaches the handler and returns the element to the pool. Until Start
 * has run, SpawnAfterimage returns null.
 */
namespace Telnolor.HiddenHeart.Pool
{
	#region using
	using System;
	using System.Collections;

	using UnityEngine;

	using Telnolor.Core;
	using Telnolor.HiddenHeart.SpineExtends;
	#endregion

	public class HHSpineAfterimagePool : NxMonoSingleton<HHSpineAfterimagePool>
	{
		private const int initialPoolSize = 10;

		private Telnolor.Pool.NxObjectPool<HHSkeletonAfterimageRenderer> AfterimagePool = null;

		void OnEnable()
		{
			gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
		}

		private IEnumerator Start()
		{
			if (AfterimagePool == null)
			{
				// 잔상생성 전용 게임오브젝트 생성
				GameObject go = new GameObject("AfterimageRendererPrefab", new System.Type[] { typeof(HHSkeletonAfterimageRenderer), typeof(MeshRenderer), typeof(MeshFilter) });
				go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
				// The template is parked off-screen so it is not seen in the scene.
				go.transform.position = Telnolor.Helper.NxHelper.outOfTheWay;
				AfterimagePool = new Telnolor.Pool.NxObjectPool<HHSkeletonAfterimageRenderer>(go, initialPoolSize);
			}
			yield return null;
		}

		/// <summary>
		/// 잔상효과를 생성한다.
		/// </summary>
		public HHSkeletonAfterimageRenderer SpawnAfterimage(SkeletonRenderer inSkeletonRenderer, Color32 inColor, float inFadeSpeed, float inFadeDelay)
		{
			if (AfterimagePool == null || inSkeletonRenderer == null)
			{
				return null;
			}

			HHSkeletonAfterimageRenderer thisAfterimageRenderer = AfterimagePool.GetElement();

			if (thisAfterimageRenderer != null)
			{
				thisAfterimageRenderer.Initialize(inSkeletonRenderer, inColor, inFadeSpeed, inFadeDelay, OnSystemFinished);

				Transform thisTransform = thisAfterimageRenderer.gameObject.transform;
				// Parenting to the source first lets the local values place the afterimage at the
				// source's position, pushed along its forward axis by MakePixelPerfectUnit.
				// Clearing the parent afterwards keeps that world pose, so the afterimage stays
				// put when the source moves.
				thisTransform.parent = inSkeletonRenderer.transform;
				thisTransform.localPosition = Vector3.forward * HHGame.MakePixelPerfectUnit;
				thisTransform.localRotation = Quaternion.identity;
				thisTransform.localScale = Vector3.one;
				thisTransform.parent = null;
			}

			return thisAfterimageRenderer;
		}

		private void OnSystemFinished(HHSkeletonAfterimageRenderer thisAfterimageRenderer)
		{
			if (null != thisAfterimageRenderer)
			{
				// Detached before release, so a reused element does not keep this handler from its
				// previous use.
				thisAfterimageRenderer.OnSystemFinished -= OnSystemFinished;

				if (AfterimagePool != null)
				{
					AfterimagePool.ReleaseElement(thisAfterimageRenderer, true);
				}
			}
		}
	}
}
