/*
 * Inventory item that tracks a player's progress on one Quest, with one counter per success
 * condition. From OnAwake to OnDestroy it listens to each condition's event: a success adds to
 * that condition's counter and a fail resets them all. QuestAsset finds the Quest by Id and caches
 * it. Each registration change and each progress change is announced on the static
 * QuestUpdateObservers event. OnDestroy must follow OnAwake, because unregistering looks up the
 * listeners that registering stored.
 */
using Finger.Items;
using Finger.Profile;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class QuestToken : IItem
{
    public delegate void QuestUpdated(QuestToken token);
    public static event QuestUpdated QuestUpdateObservers;

    /// <summary>
    /// The listeners are kept per condition so the same delegates can be removed later; JsonIgnore
    /// keeps them out of saved data.
    /// </summary>
    [JsonIgnore]
    private Dictionary<QuestCondition, UnityEngine.Events.UnityAction<int>> listeners = new Dictionary<QuestCondition, UnityAction<int>>();

    public string SerializedType { get; set; }
    public string Id { get; set; }
    public int Amount { get; set; }
    /// <summary>
    /// Created with one entry per success condition and saved with the token.
    /// </summary>
    public int[] progress { get; set; }

    [JsonIgnore]
    public int CurrentProgress
    {
        get
        {
            return progress.Sum();
        }
    }

    [JsonIgnore]
    public int MaxProgress
    {
        get
        {
            // Requirements of 2 and 3 give a MaxProgress of 5.
            return QuestAsset.successConditions.Sum(x => x.RequiredEventCount);
        }
    }

    [JsonIgnore]
    public bool isReady
    {
        get
        {
            // True once any single condition meets its requirement, not only when all do:
            // requirements [2, 3] with progress [2, 0] are ready.
            for(int i = 0; i < QuestAsset.successConditions.Length; ++i)
            {
                if(progress[i] >= QuestAsset.successConditions[i].RequiredEventCount)
                {
                    return true;
                }
            }

            return false;
        }
    }

    [JsonIgnore]
    public Quest QuestAsset
    {
        get 
        {
            // The lookup result is kept in _quest, so the search runs only until a Quest is found.
            if (_quest == null)
            {
                _quest = AssetCollection.FindAssetByType<Quest>(Id);
            }

            if(_quest == null)
            {
                Debug.LogError("Cannot find quest reference.");
            }

            return _quest; 
        }
    }
    [JsonIgnore]
    Quest _quest;

    public void OnAwake()
    {
        RegisterToEvents(QuestAsset);
    }

    public void OnDestroy()
    {
        UnRegisterFromEvents(QuestAsset);
    }

    void RegisterToEvents(Quest myQuest)
    {
        // Clearing first lets the token register again without Dictionary.Add throwing on keys
        // left from an earlier registration.
        listeners.Clear();
        for (int i = 0; i < myQuest.successConditions.Length; ++i)
        {
            int conditionIndex = i;
            // The event's int argument is ignored; each listener captures its own copy of the
            // index.
            UnityAction<int> listener = a => { OnSuccess(conditionIndex); };
            listeners.Add(myQuest.successConditions[i], listener);
            myQuest.successConditions[i].Event.Event.AddListener(listener);
        }

        for (int i = 0; i < myQuest.failConditions.Length; ++i)
        {
            int conditionIndex = i;
            UnityAction<int> listener = a => { OnFail(conditionIndex); };
            listeners.Add(myQuest.failConditions[i], listener);
            myQuest.failConditions[i].Event.Event.AddListener(listener);
        }

        if (QuestUpdateObservers != null)
        {
            QuestUpdateObservers(this);
        }
        Debug.Log(myQuest.name + " registered.");
    }

    void UnRegisterFromEvents(Quest myQuest)
    {
        for (int i = 0; i < myQuest.successConditions.Length; ++i)
        {
            myQuest.successConditions[i]?.Event.Event.RemoveListener(listeners[myQuest.successConditions[i]]);
        }

        for (int i = 0; i < myQuest.failConditions.Length; ++i)
        {
            myQuest.failConditions[i]?.Event.Event.RemoveListener(listeners[myQuest.failConditions[i]]);
        }

        listeners.Clear();

        if (QuestUpdateObservers != null)
        {
            QuestUpdateObservers(this);
        }

        Debug.Log(myQuest.name + " unregistered.");
    }

    void OnSuccess(int condition)
    {
        Debug.Log("Quest " + Id + " triggered.");
        // Once any condition is complete, further hits are not counted.
        if (!isReady)
        {
            progress[condition]++;
            if (QuestUpdateObservers != null)
            {
                QuestUpdateObservers(this);
            }
        }
    }

    void OnFail(int condition)
    {
        // Every success counter is reset, whichever fail condition fired.
        for(int i = 0; i < QuestAsset.successConditions.Length; ++i)
        {
            progress[i] = 0;
        }

        if (QuestUpdateObservers != null)
        {
            QuestUpdateObservers(this);
        }
    }

    public static QuestToken Create(Quest quest)
    {
        var qt = new QuestToken();
        // The full class name goes into SerializedType so ItemConverter can rebuild a QuestToken
        // when loading.
        qt.SerializedType = typeof(QuestToken).FullName;
        qt.Id = quest.id;

        qt.progress = new int[quest.successConditions.Length];
        for(int i = 0; i < qt.progress.Length; ++i)
        {
            qt.progress[i] = 0;
        }

        qt.Amount = 1;
        return qt;
    }
}
