/*
 * Queues game events and shows them one at a time in the battle UI from a coroutine. RegisterEvent
 * enqueues an event and restarts the coroutine if it is not running. Each pass waits the
 * configured first-event delay, then merges neighbouring queued events of the same type into one
 * clone whose per-entry counts add up. Each entry of the dequeued event is shown by instantiating
 * the event's prefab under the battle UI container for its playing time plus half a second. The
 * coroutine stops, clearing _isPlay, once the battle manager or its container is missing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class GameEvents : Singleton<GameEvents>
{
    /// <summary>
    /// True while PlayGameEvent runs. RegisterEvent checks it so that a second coroutine is not
    /// started.
    /// </summary>
    protected bool _isPlay;    
    protected Queue _gameEvents;
    /// <summary>
    /// Rebuilt on every merge pass, and swapped in as the main queue only when merging made the
    /// queue shorter.
    /// </summary>
    protected Queue _compactGameEvents;

	void Awake()
    {
        _gameEvents = new Queue();

        // With no battle UI, the listener ends after the first delay and one check. Otherwise it
        // keeps polling.
        StartEventListener();
    }

    public void RegisterEvent(GameEvent newEvent)
    {
        _gameEvents.Enqueue(newEvent);

        if(!_isPlay)
        {
            StartEventListener();
        }
    }

    public void StartEventListener()
    {
        StartCoroutine(PlayGameEvent());
    }
    
    /// <summary>
    /// Copies each AchieveEventData into a new object, so summing counts changes the copy and not
    /// the registered event.
    /// </summary>
    public GameEvent Clone(GameEvent e)
    {
        GameEvent clone = new GameEvent();
        clone.AchieveEventDatas = new List<AchieveEventData>();
        clone.Name = e.Name;
        clone.Prefab = e.Prefab;
        clone.Type = e.Type;
        foreach (var item in e.AchieveEventDatas)
        {
            AchieveEventData newData = new AchieveEventData();
            newData.AudioClip = item.AudioClip;
            newData.AchieveIcon = item.AchieveIcon;
            newData.AchieveText = item.AchieveText;
            newData.Count = item.Count;
            newData.EventIcon = item.EventIcon;
            newData.EventText = item.EventText;
            newData.Name = item.Name;
            newData.PlayingSeconds = item.PlayingSeconds;
            newData.Type = item.Type;
            clone.AchieveEventDatas.Add(newData);
        }
        return clone;
    }

    public IEnumerator PlayGameEvent()
    {
        _isPlay = true;
        while (true)
        {
            // When positive, this delay is waited on every outer pass, not only the first.
            if (Singleton<GameManager>.Instance.Config.GameSettings.ShowFirstGameEventDelay > 0)
            {
                yield return new WaitForSeconds(Singleton<GameManager>.Instance.Config.GameSettings.ShowFirstGameEventDelay);
            }
            while (_gameEvents.Count > 0)
            {
                GameEvent gameEvent = null;
                GameEvent lastGameEvent = null;
                _compactGameEvents = new Queue();
                foreach (GameEvent e in _gameEvents.ToArray())
                {
                    if(lastGameEvent == null)
                    {
                        lastGameEvent = Clone(e);
                        continue;
                    }
                    if(lastGameEvent.Type == e.Type)
                    {
                        if (!lastGameEvent.Equals(e))
                        {
                            for (int i = 0; i < e.AchieveEventDatas.Count; i++)
                            {
                                // Adds counts entry by entry, so the earlier event needs at least
                                // as many entries as the later one.
                                lastGameEvent.AchieveEventDatas[i].Count += e.AchieveEventDatas[i].Count;
                            }
                        }
                    }
                    else
                    {
                        _compactGameEvents.Enqueue(lastGameEvent);
                        lastGameEvent = Clone(e);
                    }
                }
                if(lastGameEvent != null)
                {
                    _compactGameEvents.Enqueue(lastGameEvent);
                }

                // Replaced only when something merged; otherwise the original objects stay queued
                // and the clones are dropped. For example, types X, X, Y give two compact events,
                // the first with the two X counts summed.
                if(_gameEvents.Count != _compactGameEvents.Count)
                {
                    _gameEvents = _compactGameEvents;
                }
                gameEvent = (GameEvent)_gameEvents.Dequeue();
                for (int i = 0; i < gameEvent.AchieveEventDatas.Count; i++)
                {
                    AchieveEventData data = gameEvent.AchieveEventDatas[i];
                    // If the battle UI or its container is gone, the rest of this event's entries
                    // are skipped. The event has already been dequeued by then.
                    if (BattleManager.Instance != null && BattleManager.Instance.BattleUI.GameEvents != null)
                    {
                        GameObject instance = Instantiate(gameEvent.Prefab, BattleManager.Instance.BattleUI.GameEvents.transform);
                        AchieveEvent achieveEvent = instance.GetComponent<AchieveEvent>();
                        Animator animator = instance.GetComponent<Animator>();
                        if(animator != null)
                        {
                            // The animator's IsBanner flag follows whether an ad banner is
                            // currently shown.
                            animator.SetBool("IsBanner", GameAdManager.IsShowedBanner);
                        }
                        achieveEvent.GameEvent = gameEvent;
                        achieveEvent.Data = data;
                        achieveEvent.AudioClip = data.AudioClip;
                        achieveEvent.EventText.text = data.EventText;
                        achieveEvent.EventIcon.sprite = data.EventIcon;
                        achieveEvent.AchieveText.text = data.AchieveText;
                        achieveEvent.AchieveIcon.sprite = data.AchieveIcon;

                        // Each entry stays on screen for PlayingSeconds plus 0.5 s; for example, 2
                        // s of play shows for 2.5 s before the instance is destroyed.
                        yield return new WaitForSeconds(data.PlayingSeconds + 0.5f);
                        Destroy(instance);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            if (BattleManager.Instance == null || BattleManager.Instance.BattleUI.GameEvents == null)
                break;

            // While a battle is active, checks once a second for new events.
            yield return new WaitForSeconds(1f);
        }

        _isPlay = false;
    }
}
