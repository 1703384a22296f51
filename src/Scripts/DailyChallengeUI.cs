/*
 * Lays out daily challenge cards in a row by cloning the first card for each further challenge,
 * and wires the continue button to a receiver by method name. ClearChallengeCards destroys the
 * clones and keeps the first card, which serves as the template.
 */
using System;
using UnityEngine;
using com.torvatec.framework;

public class DailyChallengeUI : PositionTweenedPanel
{
    public DailyChallengeCard[] cards_;
    public UIEventTrigger button_;

    public void Show()
    {
        NGUITools.SetActive(gameObject, true);
    }

    public void Hide()
    {
        NGUITools.SetActive(gameObject, false);
    }

    public void CreateChallengeCards(Challenge[] challenges, SaveGame savedata, bool animate_last, MonoBehaviour receiver)
    {
        // The button is wired before the empty check, so it still reaches the receiver when no
        // cards are built.
        if (receiver != null)
            button_.SetOnClickTrigger(receiver, "OnContinue");

        if (challenges == null || challenges.Length <= 0)
            return;

        // The array grows to the challenge count; the new slots start null and are filled by
        // cloning below.
        if (cards_.Length < challenges.Length)
            Array.Resize<DailyChallengeCard>(ref cards_, challenges.Length);

        Vector3 pos = cards_[0].transform.localPosition;

        for (int i = 0; i < challenges.Length; i++)
        {
            // A null challenge gets no card, which leaves a gap at its x offset.
            if (challenges[i] == null)
                continue;

            ObjectiveStatus status = savedata.GetDailyChallengeStatus(challenges[i].id_);

            GameObject card_prefab = null;
            DailyChallengeCard card = null;
            if (i == 0)
            {
                card = cards_[0];
                card_prefab = card.gameObject;
            }
            else
            {
                cards_[i] = Instantiate(cards_[0]) as DailyChallengeCard;
                card = cards_[i];
                card_prefab = card.gameObject;
                Utils.SetChild(card_prefab, cards_[0].transform.parent, true);

                // Clones sit 250 units apart along x from the first card, so the third card is at
                // the first card's position + 500.
                Vector3 add = new Vector3(i * 250, 0f, 0f);
                card_prefab.transform.localPosition = pos + add;
            }
            card_prefab.name = "ChallengeCard_" + i;

            card.Init(status.status_, challenges[i]);

            if (animate_last && i == (challenges.Length - 1))
                card.ShowPanel();
            else
                card.ShowPanelInstantly();
        }
    }
    
    public void ClearChallengeCards()
    {
        for (int i = 1; i < cards_.Length; i++)
        {
            if (cards_[i] == null)
                continue;
            DestroyImmediate(cards_[i].gameObject);
            cards_[i] = null;
        }
    }
}
