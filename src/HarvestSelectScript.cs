/*
 * Holds one count per resource type for harvest selection and mirrors the counts into input
 * fields. Start builds seven entries whose index equals the RESSOURCE value, so the int passed to
 * Init, AddRessource and RemRessource and the order of inputs all follow that ordering. Update
 * rewrites every field from output each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

// The Harvest Select Script (on the HarvestSelect Game Object) initialize the Harvest Selection.

public class HarvestSelectScript : MonoBehaviour
{
    public GameScript gameController;

    public List<RESSOURCELIST> output;
    public List<InputField> inputs;

    public void Start()
    {
        output = new List<RESSOURCELIST>();

        for (int i = 0; i < 7; i++)
        {
            RESSOURCELIST tmp;
            tmp = default(RESSOURCELIST);
            tmp.type = (RESSOURCE)i;
            tmp.multiplier = 0;

            output.Add(tmp);
        }
    }

    public void Init(int bronze, int magic, int gems, int blood, int energy, int souls, int any)
    {
        // Each entry is read, changed and written back because RESSOURCELIST is a value type and
        // the list indexer returns a copy. Changing only the copy would leave the list unchanged.
        RESSOURCELIST tmpLst = output[0];
        tmpLst.multiplier = bronze;
        output[0] = tmpLst;

        tmpLst = output[1];
        tmpLst.multiplier = magic;
        output[1] = tmpLst;

        tmpLst = output[2];
        tmpLst.multiplier = gems;
        output[2] = tmpLst;

        tmpLst = output[3];
        tmpLst.multiplier = blood;
        output[3] = tmpLst;

        tmpLst = output[4];
        tmpLst.multiplier = energy;
        output[4] = tmpLst;

        tmpLst = output[5];
        tmpLst.multiplier = souls;
        output[5] = tmpLst;

        tmpLst = output[6];
        tmpLst.multiplier = any;
        output[6] = tmpLst;


        for (int i = 0; i < output.Count; i++)
        {
            InputField tmpText = inputs[i];
            RESSOURCELIST tmpLst2 = output[i];
            tmpText.text = tmpLst2.multiplier.ToString();
        }
    }

    public void Update()
    {
        // Fields are overwritten from output every frame, so typed text does not persist and
        // counts change only through these methods. inputs needs at least seven entries.
        for (int i = 0; i < output.Count; i++)
        {
            InputField tmpText = inputs[i];
            RESSOURCELIST tmpLst = output[i];
            tmpText.text = tmpLst.multiplier.ToString();
        }
    }

    /// <summary>
    /// type is an index from 0 to 6. Add and Rem change that count by one, with no bound applied.
    /// </summary>
    public void AddRessource(int type)
    {
        RESSOURCELIST tmp = output[type];
        tmp.multiplier++;
        output[type] = tmp;
    }

    public void RemRessource(int type)
    {
        RESSOURCELIST tmp = output[type];
        tmp.multiplier--;
        output[type] = tmp;
    }

    /// <summary>
    /// Resets every count to zero, then adds each list entry's multiplier to its matching type, so
    /// duplicates sum: two entries of one type with 1 and 3 give 4.
    /// </summary>
    public void CopyList(List<RESSOURCELIST> list)
    {
        for(int i = 0; i < output.Count; i++)
        {
            RESSOURCELIST tmp = output[i];
            tmp.multiplier = 0;
            output[i] = tmp;
        }
        for(int i = 0; i < list.Count; i++)
        {
            for(int o = 0; o < output.Count; o++)
            {
                if(list[i].type == output[o].type)
                {
                    RESSOURCELIST tmp = output[o];
                    tmp.multiplier += list[i].multiplier;
                    output[o] = tmp;
                }
            }
        }
    }
}
