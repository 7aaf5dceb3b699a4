/*
 * Plays background music and one-shot sounds through MasterAudio in response to game events. Only
 * one BGM is tracked at a time: m_bgm holds its name, m_bgmPlaySoundResult the playing instance
 * and m_reservedBgm the track to switch to. A switch fades the current track out. UpdateBGM,
 * called each frame, starts the reserved track once the old variation stops, and the same check
 * restarts the current track when it ends. Pause and resume calls nest through m_bgmPauseDepth,
 * and UpdateBGM does nothing while it is above zero.
 */
using UnityEngine;
using System.Collections;
using Melvezo;
using WaterToss;
using static WaterToss.GameData;

public class AudioController : Module
{
	private const float FADE_TIME = 2.0f;				//-- seconds.
	private const int PAUSE_LIMIT = 2;

	private string m_bgm;
	private PlaySoundResult m_bgmPlaySoundResult;
	private string m_reservedBgm;
	/// <summary>
	/// Count of pauses still open; music is unpaused only when it returns to zero.
	/// </summary>
	private int m_bgmPauseDepth;


	public AudioController() {}


	public override void OnRegistered()
	{
	}


	public override void Update()
	{
		UpdateBGM();
	}


	//////////////////////////////////////////////////////////////////////////////////////////
	[Handler("GameStartUI")]
	public void Handler_GameStartUI_Layer_Enabled(UIELayerManager.Showed showed)
	{
		if (!showed.isVisible)
			return;

		if (Model.OptionInfo.Bgm)
			PlayBGM("BGM_Title");
	}

	[Handler("Map")]
	public void Handler_UIELayerManager_Enabled(UIELayerManager.Showed showed)
	{
		if (showed.isVisible)
		{
			PlayBGM("BGM_Map");
			PlaySound("Map_Start");
		}
	}

	[Handler]
	public void Handler_MapUIController(MapUIController.StageSelected info)
	{
		City selectedStage = Model.Data.FindCity(info.m_stage_num);

		// Only major cities change the music on selection.
		if (selectedStage != null && selectedStage.isMajorCity)
			PlayStageBGM(selectedStage.stageNumber);
	}

	[Handler]
	public void Handler_SelectStageUI(SelectStageUIController.SelectionCanceled canceled)
	{
		PlayBGM("BGM_Map");
	}

	//--

	[Handler]
	public void Handler_WaterTank(WaterTank.RearrangementStarted started)
	{
		PlayBGM("BGM_Rearrangement");
		PlaySound("Voice_Announcement");
	}

	[Handler]
	public void Handler_WaterTank(WaterTank.RearrangementEnded ended)
	{
		PlaySound("Rearrangement_End");
	}

	[Handler]
	public void Handler_WaterTank(WaterTossController.StageStarted stageStarted)
	{
		if (stageStarted.mode == WaterTank.SimulationType.Pinball)
		{
			PlayBGM("BGM_Pinball");
		}
		else
		{
			PlayStageBGM();
		}
	}

	[Handler]
	public void Handler_WaterTank(WaterTossController.StageFinished finished)
	{
		if (finished.clear)
		{
			StopBGM();
			PlaySound("Stage_Success");
		}
	}

	[Handler]
	public void Handler_WaterTank(WaterTank.PinballSpentHalfGold spentHalf)
	{
	}

	[Handler]
	public void Handler_WaterTankModel(StageInfo.TimeWarning warning)
	{
		PlayBGM("BGM_TimeWarning");
	}

	[Handler]
	public void Handler_WaterTankModel(StageInfo.TimeExpandingStarted started)
	{
		PauseBGM();
	}

	[Handler]
	public void Handler_WaterTankModel(StageInfo.TimeExpandingFinished started)
	{
		ResumeBGM();
	}

	[Handler]
	public void Handler_WaterTankModel(StageInfo.TimeOvered overed)
	{
		StopBGM();
		PlaySound("Stage_Fail");
	}


	[Handler]
	void Handler_UIController(UIController.OpenedPauseWindow opened)
	{
		PauseBGM();
	}

	[Melvezo.Handler]
	void Handler_UIController(UIController.ClosedPauseWindow closed)
	{
		ResumeBGM();
	}

	//--

	[Handler]
	public void Handler_OptionInfo(OptionInfo.BGMChanged info)
	{
		// Restarts the last tracked name only when no instance is held; while one is held,
		// UpdateBGM keeps it going.
		if (Model.OptionInfo.Bgm)
		{
			if (m_bgmPlaySoundResult == null)
				PlayBGM(m_bgm);
		}
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	void PlaySound(string sound)
	{
		MasterAudio.PlaySound(sound);
	}

	void PlayStageBGM()
	{
		PlayStageBGM(Model.StageInfo.stageId);
	}

	void PlayStageBGM(int stageNumber)
	{
		var _mapController = GameSystem.FindModule<MapController>();
		if (_mapController == null) return;

		var _stage = _mapController.GetStage(stageNumber);
		if (_stage == null)
			return;

		// Major stages share one track, and the others alternate by city number parity, e.g.
		// stageNumber 7 gives 7 % 2 + 1 = 2 and BGM_Stage_02.
		if (_stage.Setup.Type == MapStageSetup.StageKind.Major)
		{
			PlayBGM("BGM_Stage_City");
		}
		else if (_stage.City != null)
		{
			PlayBGM(string.Format("BGM_Stage_{0:D02}", _stage.City.stageNumber % 2 + 1));
		}
	}

	void PlayBGM(string name)
	{
		// Asking for the track already tracked does nothing. A different name is reserved and the
		// current track faded out, and UpdateBGM starts the reserved one once the fade stops
		// playback. The forced resume resets the pause count so that UpdateBGM is no longer
		// skipped.
		if (m_bgmPlaySoundResult != null)
		{
			if (m_bgm != name)
			{
				m_reservedBgm = name;
				ResumeBGM(true);
				FadeOutBGM();
			}
		}
		else
		{
			m_bgm = name;
			m_bgmPlaySoundResult = MasterAudio.PlaySound(name);
		}
	}

	void ReserveBGM(string name)
	{
		//-- 설정된게 없으면 즉시 play
		if (m_bgmPlaySoundResult == null)
		{
			PlayBGM(name);
			return;
		}

		//-- 설정되어있으면 닫히면 play 하도록
		m_reservedBgm = name;
	}

	private void FadeOutBGM()
	{
		if (m_bgmPlaySoundResult != null && m_bgmPlaySoundResult.Variation != null)
		{
			// Coroutines already running on the variation are stopped before the fade starts.
			m_bgmPlaySoundResult.Variation.StopAllCoroutines();
			m_bgmPlaySoundResult.Variation.FadeOutNow(FADE_TIME);

			//-- Sound variation property updater 활성화
			var _updater = m_bgmPlaySoundResult.Variation.myTransform.GetComponent<SoundGroupVariationUpdater>();
			if (_updater != null)
				_updater.enabled = true;
		}
	}

	private void StopBGM()
	{
		ResumeBGM(true);
		FadeOutBGM();

		// Clearing the instance stops UpdateBGM from restarting music until the next PlayBGM.
		m_bgm = string.Empty;
		m_bgmPlaySoundResult = null;
		m_reservedBgm = string.Empty;
	}

	private void PauseBGM()
	{
		m_bgmPauseDepth++;

		Debug.Log("AudioController.PauseBGM() : pause depth : " + m_bgmPauseDepth);

		//-- 최초 pause 시만
		if (m_bgmPauseDepth == 1 && !string.IsNullOrEmpty(m_bgm))
			componentProc.StartCoroutine(Coroutine_PauseBGM());
	}

	/// <summary>
	/// Waits one frame, then pauses the group named by m_bgm as it reads at that moment.
	/// </summary>
	private IEnumerator Coroutine_PauseBGM()
	{
		yield return null;
		MasterAudio.PauseSoundGroup(m_bgm);
	}

	private void ResumeBGM(bool force = false)
	{
		// Two pauses give a depth of 2: the first resume leaves 1 and keeps music paused, and the
		// second reaches 0 and unpauses. A resume that goes below zero, or a forced one that
		// leaves the count above zero, resets it to 0 without unpausing.
		m_bgmPauseDepth--;

		if (m_bgmPauseDepth == 0)
		{
			if (!string.IsNullOrEmpty(m_bgm))
				MasterAudio.UnpauseSoundGroup(m_bgm);
		}
		else if (m_bgmPauseDepth < 0 || force)
		{
			m_bgmPauseDepth = 0;
		}
	}

	void UpdateBGM()
	{
		//-- PausingBGM 모두 풀릴 때까지 건너
		if (m_bgmPauseDepth > 0)
			return;

		if (m_bgmPlaySoundResult == null)
			return;

		if (m_bgmPlaySoundResult.Variation == null || !m_bgmPlaySoundResult.Variation.isPlaying)
		{
			//-- 끊겼으면 다시 재생, 예약된 것 체크, MasterAudio 의 Loop 옵션으로는
			//-- 재생간 간극이 일어나는 문제가 있어서 pause 옵션에서 걸리면 정지시키고
			//-- 강제 플레이를 시킴. 새 BGM 이 예약되어있으면 갈게.
			if (!string.IsNullOrEmpty(m_reservedBgm))
			{
				// The reserved name becomes the current one and is cleared, so it is picked up
				// once only.
				m_bgmPlaySoundResult = MasterAudio.PlaySound(m_reservedBgm);
				m_bgm = m_reservedBgm;
				m_reservedBgm = string.Empty;
			}
			else	//-- 현재 BGM that was played 그대로 재생.
			{
				m_bgmPlaySoundResult = MasterAudio.PlaySound(m_bgm);
			}
		}
	}
}
