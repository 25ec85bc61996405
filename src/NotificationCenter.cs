/*
 * Queues short on-screen notifications and shows them in a fixed set of placeholder slots.
 * CreateNew adds messages to a queue, and CheckQueue, run every half second, moves the next one
 * into the first empty slot, where SpawnNotification builds it from MetadataDB.overlayPrefab. The
 * last instance to wake is stored in the static field instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NotificationCenter : MonoBehaviour
{
    public enum Severity
    {
        Normal,
        High
    }

    public enum Length
    {
        Short,
        Long
    }

    public enum Style
    {
        Default,
        Warning
    }

    public static Color notificationWarning;

    public RectTransform[] placeholders;
    public const string exclamationMark = "!";
    public const string questionMark = "?";

    public static int startHash;
    public static int finishHash;

    public static NotificationCenter instance;

    private Queue notificationQueue;

    public void CreateNew(Severity severity, Style style, Length length, string content)
    {
        // High severity always gets queued; normal severity only while MetadataDB.helpHidden is
        // false.
        if (severity == Severity.High || !MetadataDB.helpHidden)
        {
            notificationQueue.Enqueue(new NotificationMetadata(style, length, content));
        }
    }

    void Awake()
    {
        // The static hashes and warning color are set up only by the first instance to wake, while
        // startHash is still zero.
        if (startHash == 0)
        {
            startHash = Animator.StringToHash("Start");
            finishHash = Animator.StringToHash("Finish");
            notificationWarning = new Color(1f, 0f, 0f, 0.5098f);
        }

        notificationQueue = new Queue();
        instance = this;

        // CheckQueue runs first after one second and then every half second.
        InvokeRepeating("CheckQueue", 1f, 0.5f);
    }

    void CheckQueue()
    {
        if (notificationQueue.Count > 0)
        {
            // At most one notification spawns per tick; when every slot holds a child, the message
            // waits in the queue.
            for (int i = 0; i < placeholders.Length; i++)
            {
                if (placeholders[i].childCount == 0)
                {
                    SpawnNotification(i, (NotificationMetadata)notificationQueue.Dequeue());
                    break;
                }
            }
        }
    }

    void SpawnNotification(int placeholderIndex, NotificationMetadata mMetadata)
    {
        RectTransform notification = Instantiate(MetadataDB.overlayPrefab) as RectTransform;

        notification.SetParent(placeholders[placeholderIndex], false);
        notification.SetAsLastSibling();

        if (mMetadata.style == Style.Warning)
        {
            var content = notification.GetChild(0);
            // Warning style colors the first child red at about half opacity and shows an
            // exclamation mark.
            content.GetComponent<Image>().color = notificationWarning;
            content.GetComponentInChildren<Text>().text = exclamationMark;
        }

        if (mMetadata.length == Length.Long)
        {
            // Long notifications set the Start integer to 1 on the prefab's animator.
            notification.GetComponent<Animator>().SetInteger(startHash, 1);
        }

        // The message text goes into the prefab's second child.
        notification.GetChild(1).GetComponent<Text>().text = mMetadata.content;
    }

    void OnDestroy()
    {
        // Clears the static reference so no destroyed instance is reached through it.
        instance = null;
    }
}

/// <summary>
/// Holds the style, length and text of one queued notification until it is shown.
/// </summary>
public class NotificationMetadata
{
    public NotificationCenter.Style style;
    public NotificationCenter.Length length;
    public string content;

    public NotificationMetadata(NotificationCenter.Style style, NotificationCenter.Length length, string content)
    {
        this.style = style;
        this.length = length;
        this.content = content;
    }
}
