/*
 * Puts copies of the chosen passives into the passive slots, announces each filled slot to every
 * player over Photon, and shows a tooltip while the pointer is over a slot holding a passive.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;

public class PassivesManager : MonoBehaviour
{
    [SerializeField]
    private List<Passive> startingPassives;
    [SerializeField]
    private Transform passivesParent;
    [SerializeField]
    private SkillSlot[] passiveSlots;
    [SerializeField]
    private PassivesTooltip passivesTooltip;

    void OnValidate()
    {
        if (passivesParent != null)
        {
            // Refreshes the slot array in the editor from the children of passivesParent, so slot
            // order follows hierarchy order.
            passiveSlots = passivesParent.GetComponentsInChildren<SkillSlot>();
        }
    }
    void Start()
    {
        //Subscribe to passive events
        for (int i = 0; i < passiveSlots.Length; i++)
        {
            passiveSlots[i].OnPointerEnterEvent += Enter;
            passiveSlots[i].OnPointerExitEvent += Exit;
        }
    }

    public void InitializePassives(List<Passive> selectedPassives)
    {
        startingPassives = selectedPassives;

        SetStartingPassives();
    }

    private void SetStartingPassives()
    {
        if (startingPassives != null)
        {
            // Fills slots from index 0. Passives beyond the slot count are dropped, and slots past
            // the end of the list keep whatever passive they already held.
            for (int i = 0; i < startingPassives.Count && i < passiveSlots.Length; i++)
            {
                // Instantiate gives each slot its own copy, so changes to it do not touch the
                // selected asset.
                passiveSlots[i].passive = Object.Instantiate(startingPassives[i]);
            }
            ActivatePassives();
        }
    }

    private void ActivatePassives()
    {
        for (int i = 0; i < passiveSlots.Length; i++)
        {
            if (passiveSlots[i].passive != null)
            {
                EVENT_Passive(passiveSlots[i].passive);
            }
        }
    }

    private void EVENT_Passive(Passive passive)
    {
        object[] content = { passive.code, CrossSceneStaticInfo.CommanderSelection };
        // ReceiverGroup.All includes the sending client, and the event is sent reliably, carrying
        // the passive's code and the local commander selection.
        RaiseEventOptions raiseEventOptions = new RaiseEventOptions() { Receivers = ReceiverGroup.All };
        PhotonNetwork.RaiseEvent(CrossSceneStaticInfo.UPGRADE_PASSIVE, content, raiseEventOptions, ExitGames.Client.Photon.SendOptions.SendReliable);
    }

    public void Enter(SkillSlot skillSlot)
    {
        if (skillSlot.passive != null)
            passivesTooltip.ShowTooltip(skillSlot.passive);
    }

    public void Exit(SkillSlot skillSlot)
    {
        if (skillSlot.passive != null)
            passivesTooltip.HideTooltip();
    }
}
