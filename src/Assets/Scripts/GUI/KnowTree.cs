/*
 * Drives a knowledge-tree screen with three tabs (word, sentence, spell), ten word buttons, an
 * intro popup and a Back button. PageIndex records the visible tab; SetPanel hides the previous
 * tab's panel and re-enables its button, then shows the chosen panel and disables its button so it
 * cannot be clicked twice. Start wires every button and shows the word tab, matching the initial
 * PageIndex of 0. Each word button opens the pIntro popup, the OK button closes it, and Back loads
 * the Main scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class KnowTree : MonoBehaviour {
    #region component
    public Button bBack = null;
    public Button bIntroOk = null;
    public GameObject pIntro = null;
    public Button bWord1 = null;
    public Button bWord2 = null;
    public Button bWord3 = null;
    public Button bWord4 = null;
    public Button bWord5 = null;
    public Button bWord6 = null;
    public Button bWord7 = null;
    public Button bWord8 = null;
    public Button bWord9 = null;
    public Button bWord10 = null;
    /// <summary>
    /// 0 word, 1 sentence, 2 spell; must name the panel actually shown, since SetPanel uses it to
    /// decide what to hide.
    /// </summary>
    private int PageIndex = 0;
    public Button bWordPage = null;
    public Button bSenPage = null;
    public Button bSpellPage = null;
    public GameObject pWord = null;
    public GameObject pSen = null;
    public GameObject pSpell = null;
    #endregion

    // Use this for initialization
    void Start () {
        bBack.onClick.AddListener(OnBackClick);
        bIntroOk.onClick.AddListener(OnIntroOkClick);
        bWordPage.onClick.AddListener(OnWordPageClick);
        bSenPage.onClick.AddListener(OnSenPageClick);
        bSpellPage.onClick.AddListener(OnSpellPageClick);
        // Each delegate captures its own fixed name, so one handler serves all ten buttons.
        bWord1.onClick.AddListener(delegate ()
        {
            OnButtonClick("word1");
        });
        bWord2.onClick.AddListener(delegate ()
        {
            OnButtonClick("word2");
        });
        bWord3.onClick.AddListener(delegate ()
        {
            OnButtonClick("word3");
        });
        bWord4.onClick.AddListener(delegate ()
        {
            OnButtonClick("word4");
        });
        bWord5.onClick.AddListener(delegate ()
        {
            OnButtonClick("word5");
        });
        bWord6.onClick.AddListener(delegate ()
        {
            OnButtonClick("word6");
        });
        bWord7.onClick.AddListener(delegate ()
        {
            OnButtonClick("word7");
        });
        bWord8.onClick.AddListener(delegate ()
        {
            OnButtonClick("word8");
        });
        bWord9.onClick.AddListener(delegate ()
        {
            OnButtonClick("word9");
        });
        bWord10.onClick.AddListener(delegate ()
        {
            OnButtonClick("word10");
        });
        bWordPage.interactable = false;
        pWord.SetActive(true);
    }

    /// <summary>
    /// Whatever name arrives, listed in the switch or not, the method ends by showing pIntro.
    /// </summary>
    private void OnButtonClick(string buttonName)
    {
        switch(buttonName)
        {
            case "word1": break;
            case "word2": break;
            case "word3": break;
            case "word4": break;
            case "word5": break;
            case "word6": break;
            case "word7": break;
            case "word8": break;
        }
        pIntro.SetActive(true);
    }

    private void OnIntroOkClick()
    {
        Global.Log("click Back");
        pIntro.SetActive(false);
    }

    private void OnBackClick()
    {
        Global.Log("click Back");
        // Loads by scene name, so a scene called Main must be in the build settings.
        Application.LoadLevel("Main");
    }

    /// <summary>
    /// Example: with PageIndex 0 and index 2, the word button is re-enabled and pWord hidden, then
    /// the spell button is disabled and pSpell shown, and PageIndex becomes 2. An index outside 0
    /// to 2 hides the current panel, shows none and is still stored.
    /// </summary>
    private void SetPanel(int index)
    {
        if (PageIndex == 0)
        {
            bWordPage.interactable = true;
            pWord.SetActive(false);
        }
        else if (PageIndex == 1)
        {
            bSenPage.interactable = true;
            pSen.SetActive(false);
        }
        else if (PageIndex == 2)
        {
            bSpellPage.interactable = true;
            pSpell.SetActive(false);
        }

        if (index == 0)
        {
            bWordPage.interactable = false;
            pWord.SetActive(true);
        }
        else if(index == 1)
        {
            bSenPage.interactable = false;
            pSen.SetActive(true);
        }
        else if(index == 2)
        {
            bSpellPage.interactable = false;
            pSpell.SetActive(true);
        }
        PageIndex = index;
    }

    void OnWordPageClick()
    {
        SetPanel(0);
        pWord.SetActive(true);
        bWordPage.interactable = false;

    }
    void OnSenPageClick()
    {
        SetPanel(1);
        pSen.SetActive(true);
        bSenPage.interactable = false;

    }
    void OnSpellPageClick()
    {
        SetPanel(2);
        pSpell.SetActive(true);
        bSpellPage.interactable = false;
    }
}
