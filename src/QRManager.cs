/*
 * Turns a scanned QR code into in-game rewards. Start hooks QrScanFinished to the decode
 * controller; the scanned text, device identifier and app version go into a GET request, and the
 * JSON reply fills _response. SetRewards turns each positive quantity into a Reward. Cycle and
 * Callback_RewardCollected then step through _rewards with the shared _index, one prompt at a
 * time, and wait for the prompt's callback before moving to the next reward.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class QRManager : MonoBehaviour
{
    public QrReturn _response = new QrReturn();

    public QRCodeDecodeController e_qrController;

    [System.Serializable]
    public class QrReturn
    {
        /// <summary>
        /// This must be true for any reward to be granted; JsonUtility leaves absent fields at
        /// their defaults, so a reply without it counts as invalid.
        /// </summary>
        public bool answer;
        public int gummies;
        public int lives;
        public int powerupa;
        public int powerupb;
        public int powerupc;
        public int powerupd;
        public int token;
    }

    private void Start()
    {
        // Without a controller assigned, no scan ever reaches this class.
        if (e_qrController != null)
        {
            e_qrController.onQRScanFinished += new QRCodeDecodeController.QRScanFinished(QrScanFinished);
        }
    }

    private void QrScanFinished(string dataText)
    {
        print("data; " + dataText);

        string devBaseURL = "http://qr-rewards.example/";
        string _udid = SystemInfo.deviceUniqueIdentifier;
        string _appVersion = Application.version;
        string _appSpend = "123";
        string _qrcode = dataText;

        // The QR text is escaped because it can contain characters such as & or = that would
        // otherwise split the query.
        string devURL = devBaseURL + "?udid=" + _udid + "&qr=" + WWW.EscapeURL(_qrcode) + "&appversion=" + _appVersion + "&AppSpend=" + _appSpend;


        StartCoroutine(GetQRResponseFromServer(devURL));
    }

    private string StripAndClean(string _s)
    {
        _s = _s.ToLower();
        return _s;
    }

    IEnumerator GetQRResponseFromServer(string _url)
    {
        WWW www = new WWW(_url);
        yield return www;
        print("server response: " + www.text);

        // A failed request or a body that is no answer grants nothing.
        try { _response = string.IsNullOrEmpty(www.error) ? JsonUtility.FromJson<QrReturn>(www.text) : null; }
        catch (System.ArgumentException) { _response = null; }
        if (_response == null)
        {
            Debug.LogError("[QRManager] No answer from the server; " + www.error);
            www.Dispose();
            yield break;
        }
        www.Dispose();
        SetRewards();
    }

    bool BoolConvert(string _answer)
    {
        if (_answer == "yes")
        {
            return true;
        }

        
        return false;
    }

    [System.Serializable]
    public class Reward
    {
        public GlobalController.Consumables _consumable;
        public int _quantity;
    }

    public List<Reward> _rewards = new List<Reward>();

    void SetRewards()
    {
        // An invalid code only shows a prompt, leaving _rewards and _index as they were.
        if (!_response.answer)
        {
            CommonUI.Instance.ShowBasicPrompt("Oh no!", "The code you have scanned is no longer valid. Try finding another one!");
            return;
        }

        // Clearing the list and resetting _index together restart the sequence at the first entry
        // of this reply.
        _rewards.Clear();
        _index = 0;

        // The checks run in a fixed order (gummies, lives, token, then powerups A to D), and that
        // is the order of the prompts; a reply with gummies 5, lives 0 and token 2 gives two
        // entries, gummies first.
        if (_response.gummies > 0)
        {
            Reward _reward = new Reward();
            _reward._consumable = GlobalController.Consumables.Gummies;
            _reward._quantity = _response.gummies;
            _rewards.Add(_reward);
        }
        if (_response.lives > 0)
        {
            Reward _reward = new Reward();
            _reward._consumable = GlobalController.Consumables.Lives;
            _reward._quantity = _response.lives;
            _rewards.Add(_reward);
        }
        if (_response.token > 0)
        {
            Reward _reward = new Reward();
            _reward._consumable = GlobalController.Consumables.Token;
            _reward._quantity = _response.token;
            _rewards.Add(_reward);
        }
        if (_response.powerupa > 0)
        {
            Reward _reward = new Reward();
            _reward._consumable = GlobalController.Consumables.PowerupA;
            _reward._quantity = _response.powerupa;
            _rewards.Add(_reward);
        }
        if (_response.powerupb > 0)
        {
            Reward _reward = new Reward();
            _reward._consumable = GlobalController.Consumables.PowerupB;
            _reward._quantity = _response.powerupb;
            _rewards.Add(_reward);
        }
        if (_response.powerupc > 0)
        {
            Reward _reward = new Reward();
            _reward._consumable = GlobalController.Consumables.PowerupC;
            _reward._quantity = _response.powerupc;
            _rewards.Add(_reward);
        }
        if (_response.powerupd > 0)
        {
            Reward _reward = new Reward();
            _reward._consumable = GlobalController.Consumables.PowerupD;
            _reward._quantity = _response.powerupd;
            _rewards.Add(_reward);
        }


        StartCoroutine(Cycle());

    }

    int _index = 0;

    /// <summary>
    /// The reward prompt calls this back, since Cycle hands it this GameObject and this method's
    /// name. Each call moves on one entry and starts the next Cycle.
    /// </summary>
    public void Callback_RewardCollected()
    {
        _index = _index + 1;
        StartCoroutine(Cycle());
    }


    IEnumerator Cycle()
    {
        yield return new WaitForSeconds(0.5f);

        // Past the last entry the sequence ends quietly; an empty list shows no prompt at all.
        if (_index >= _rewards.Count)
        {
            yield break;
        }
        CommonUI.Instance.ShowRewardPrompt(_rewards[_index]._consumable, _rewards[_index]._quantity, this.gameObject, "Callback_RewardCollected", false);
        // The consumable is added and saved as soon as the prompt opens, before the player
        // collects it.
        PlayerManager.Instance.IncreaseUserConsumables(_rewards[_index]._consumable, _rewards[_index]._quantity);
        PlayerManager.Instance.SavePlayerData();
    }

}
