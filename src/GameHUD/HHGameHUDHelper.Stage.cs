using System.Collections.Generic;

using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Networks;

using static CYRATIA.Unity.Client.HHProtocol;

namespace Telnolor.HiddenHeart.GameHUD
{
	/// <summary>
	/// Scenario stages: which are open to the player, their clear grades and remaining tries,
	/// and the stage after the player's progress. Stages are ordered by stage type, then
	/// sequence; the progress of each difficulty is the last stage cleared (sequence 0: none of
	/// that type), and the stage after it is the one the player plays next.
	/// </summary>
	public partial class HHGameHUDHelper
	{
		static GamePlayStatusInfo GamePlayInfo { get { return NxSingleton<HHNetworkPlayer>.instance.GamePlayInfo; } }

		/// <summary>The progress of a difficulty (Normal, Hard, Hell/Master); null when unknown.</summary>
		static GamePlayProgressStageInfo GetProgress(int difficulty)
		{
			GamePlayStatusInfo info = GamePlayInfo;
			if (info == null)
				return null;
			switch ((StageDifficultyType)difficulty)
			{
				case StageDifficultyType.Normal: return info.ScenarioNormalStageInfo;
				case StageDifficultyType.Hard: return info.ScenarioHardStageInfo;
				case StageDifficultyType.Hell: return info.ScenarioMasterStageInfo;
			}
			return null;
		}

		static int CompareStage(int typeA, int seqA, int typeB, int seqB)
		{
			int ret = typeA.CompareTo(typeB);
			return (ret != 0) ? ret : seqA.CompareTo(seqB);
		}

		/// <summary>
		/// The scenario stage after (stageType, stageSeq) at a difficulty: the next sequence of
		/// that type, or the first of the next type; null after the last stage.
		/// </summary>
		public static cgt_StageInfo GetNextStageInfo(int stageType, int stageSeq, int difficulty)
		{
			List<cgt_StageInfo> stages = ArchetypeDataMgr.GetStageInfo(MatchType.SCENARIO);
			cgt_StageInfo next = null;
			for (int i = 0; i < stages.Count; ++i)
			{
				cgt_StageInfo stage = stages[i];
				if (stage.GameDifficulty != difficulty || CompareStage(stage.StageType, stage.StageSeq, stageType, stageSeq) <= 0)
					continue;
				if (next == null || CompareStage(stage.StageType, stage.StageSeq, next.StageType, next.StageSeq) < 0)
					next = stage;
			}
			return next;
		}

		/// <summary>
		/// Whether the player may play a scenario stage: it is cleared already or it is the stage
		/// after the progress of its difficulty. Hard and Hell stages also need the same stage
		/// cleared one difficulty lower.
		/// </summary>
		public static bool IsOpenedScenarioStage(int stageType, int stageSeq, int difficulty, int stageDivision)
		{
			GamePlayProgressStageInfo progress = GetProgress(difficulty);
			if (progress == null)
				return difficulty == (int)StageDifficultyType.Normal && GetNextStageInfo(0, 0, difficulty) is cgt_StageInfo first
					&& first.StageType == stageType && first.StageSeq == stageSeq;

			bool opened;
			if (CompareStage(stageType, stageSeq, progress.ProgressStageType, progress.ProgressStageSeq) <= 0)
			{
				opened = true;
			}
			else
			{
				cgt_StageInfo next = GetNextStageInfo(progress.ProgressStageType, progress.ProgressStageSeq, difficulty);
				opened = next != null && CompareStage(stageType, stageSeq, next.StageType, next.StageSeq) == 0;
			}

			if (opened && difficulty > (int)StageDifficultyType.Normal)
			{
				GamePlayProgressStageInfo lower = GetProgress(difficulty - 1);
				opened = lower != null && CompareStage(stageType, stageSeq, lower.ProgressStageType, lower.ProgressStageSeq) <= 0;
			}
			return opened;
		}

		public static bool IsOpenedScenarioStage(cgt_StageInfo stageInfo)
		{
			return stageInfo != null && IsOpenedScenarioStage(stageInfo.StageType, stageInfo.StageSeq, stageInfo.GameDifficulty, stageInfo.StageDivision);
		}

		/// <summary>What the player knows of a stage (clear grade, tries left); null for a stage never played.</summary>
		static ScenarioGamePlayStateData GetStageState(cgt_StageInfo stageInfo)
		{
			GamePlayStatusInfo info = GamePlayInfo;
			if (stageInfo == null || info == null || info.ScenarioGamePlayStates == null)
				return null;
			return info.ScenarioGamePlayStates.Find(state => state.StageType == stageInfo.StageType
				&& state.StageSeq == stageInfo.StageSeq && state.StageDifficulty == stageInfo.GameDifficulty);
		}

		/// <summary>The best clear grade of a stage (0: not cleared).</summary>
		public static int GetStageClearGrade(cgt_StageInfo stageInfo)
		{
			ScenarioGamePlayStateData state = GetStageState(stageInfo);
			return (state != null) ? state.StageClearGrade : 0;
		}

		/// <summary>
		/// How many more times a stage can be played today: int.MaxValue when it has no limit,
		/// its whole limit when it was never played.
		/// </summary>
		public static int GetStagePossiblePlayCount(cgt_StageInfo stageInfo)
		{
			if (stageInfo == null)
				return 0;
			if (stageInfo.PlayLimit <= 0)
				return int.MaxValue;
			ScenarioGamePlayStateData state = GetStageState(stageInfo);
			return (state != null) ? state.PossiblePlayCount : stageInfo.PlayLimit;
		}
	}
}
