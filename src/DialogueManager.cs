using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Queue of dialogues shown one at a time in the dialogue box; "Submit" shows the next sentence.
/// </summary>
public class DialogueManager : MonoBehaviour
{
    public RectTransform dialogueBox;
    public TMP_Text dialogueText;

    public bool inDialogue = false;
    public Dialogue currentDialogue;

    /// <summary>
    /// The box's anchored y; it moves to -positionOffset while the player's screen y is above
    /// boxYThreshold, so as not to cover him.
    /// </summary>
    public float positionOffset = -270;
    public float boxYThreshold = 360;

    LinkedList<Dialogue> queue = new LinkedList<Dialogue>();
    int sentence;

    public void EnqueueDialogue(Dialogue dialogue)
    {
        queue.AddLast(dialogue);
    }

    public void PushImmediateDialogue(Dialogue dialogue)
    {
        queue.AddFirst(dialogue);
    }

    /// <summary>
    /// Takes the dialogue at the front of the queue and shows its first sentence.
    /// </summary>
    public void PlayDialogue()
    {
        if (queue.Count == 0)
            return;

        currentDialogue = queue.First.Value;
        queue.RemoveFirst();
        sentence = 0;
        inDialogue = true;
        dialogueBox.gameObject.SetActive(true);
        dialogueText.text = currentDialogue.sentences[0];
    }

    public void EndDialogue()
    {
        inDialogue = false;
        dialogueBox.gameObject.SetActive(false);
    }

    void Update()
    {
        if (inDialogue && Input.GetButtonDown("Submit"))
        {
            if (sentence + 1 < currentDialogue.sentences.Length)
                dialogueText.text = currentDialogue.sentences[++sentence];
            else if (!currentDialogue.stayOnScreen)
                EndDialogue();
        }

        GameObject player = GameObject.Find("Player");
        if (player)
        {
            float playerY = Camera.main.WorldToScreenPoint(player.transform.position).y;
            dialogueBox.anchoredPosition = new Vector2(dialogueBox.anchoredPosition.x, playerY > boxYThreshold ? -positionOffset : positionOffset);
        }
    }
}
