/*
 * Runs a picture-card book scene. Awake hides the root and starts music. Start loads the page
 * description info.json from the flipGameFolder folder into pageInfo, then loads page 0 and shows
 * it. Dragging the slide button changes the angle property, which rotates one of two flip parts
 * chosen by the page's fliptype. Releasing snaps the card shut or open, and _playWord then plays
 * the page's voice lines, its frame animation and the arrows. moveCard swaps pages under a sliding
 * copy of the board. Pages past set indices need a free code or a purchase, and SWMain.locked
 * blocks input while an overlay or the menu is open.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using UniRx;
using UnityEngine;

/// <summary>
/// Menu button state. none while the cover (page 0) is shown and the menu button is hidden. normal
/// while the button is visible and the menu is closed. show only after the menu's slide-in tween
/// has completed.
/// </summary>
public enum MenuState
{
    none,
    normal,
    show
}

/// <summary>
/// 卡片场景
/// </summary>
public class FlipGameScene2 : MonoBehaviour
{
    /// <summary>
    /// Parent of both boards. moveCard slides it by 653 units to either side and puts it back at
    /// the origin once the slide ends.
    /// </summary>
    GameObject boardAll;
    /// <summary>
    /// Rotated between 0 and -180 degrees about x on pages whose fliptype is 0.
    /// </summary>
    Transform flipPart0;
    /// <summary>
    /// Rotated between 0 and 180 degrees about x on pages whose fliptype is 1.
    /// </summary>
    Transform flipPart1;
    /// <summary>
    /// Face card under flipPart0. The angle setter nudges its y position as the flip passes -80
    /// degrees.
    /// </summary>
    Transform cardA0;
    Transform cardA1;
    /// <summary>
    /// Static, so it keeps its value when the scene is loaded again. updateImage resets it to none
    /// on the cover and to normal when leaving it.
    /// </summary>
    public static MenuState menuState;

    /// <summary>
    /// Page description indexed by currentPage. It uses the arrays fliptype, loop, location and
    /// title1_cn/title1_en/title2_cn/title2_en, the value pagecount and an optional textscale.
    /// Almost every handler reads it, so none may run before Start has decoded it.
    /// </summary>
    JsonData pageInfo;
    int currentPage = 0;
    int pageCount = 0;
    /// <summary>
    /// Names the folder under flipgame/ that every image, json and sound path of the scene is built
    /// from.
    /// </summary>
    static public string flipGameFolder = "familymembers";
    // 翻书角度
    float _angle;
    /// <summary>
    /// releaseCard tweens this property by its name "angle" through SWAnimator.DoAnimation, so
    /// every animated step goes through the setter below as well as every drag step.
    /// </summary>
    public float angle
    {
        get
        {
            return _angle;
        }
        set
        {
            _angle = value;
            // The setter reads pageInfo on every assignment, so setting angle before Start has
            // loaded the page data throws.
            int index = pageInfo["fliptype"][currentPage].ToInt();
            if (index == 0)
                flipPart0.localEulerAngles = new Vector3(value, 0, 0);
            else if (index == 1)
                flipPart1.localEulerAngles = new Vector3(value, 0, 0);
            // An angle of exactly -80 (or 80 for fliptype 1) matches none of the four branches and
            // leaves the card where it was.
            if (angle < -80 && index == 0)
            {
                // cardAOffsetY is the cover-card centring offset from updateImage. For example, an
                // offset of 16 puts the card at 340.79 - 16 = 324.79.
                cardA0.localPosition = new Vector3(0, 340.79f - cardAOffsetY, 0);
            }
            else if (angle > -80 && index == 0)
            {
                cardA0.localPosition = new Vector3(0, 341.1f - cardAOffsetY, 0);
                // The existing comment names the device. The three screen heights get a slightly
                // higher card y than other screens.
                if (Screen.height == 640 || Screen.height == 750 || Screen.height == 1080)//ipad 4
                {
                    cardA0.localPosition = new Vector3(0, 341.8f - cardAOffsetY, 0);
                }
            }
            else if (angle > 80f && index == 1)
            {
                // Fliptype 1 past 80 degrees. With cardAOffsetY 16, y becomes 341.3 - 16 - 0.2 =
                // 325.1. With cardAOffsetY 0 it stays at 341.3.
                var offset = 0f;
                if (cardAOffsetY != 0)
                {
                    offset = -0.2f;
                }
                cardA1.localPosition = new Vector3(0, 341.3f - cardAOffsetY + offset, 0);
            }
            else if (angle < 80f && index == 1)
            {
                // Fliptype 1 below 80 degrees. With cardAOffsetY 16, y becomes 340.8 - 16 - 0.6 =
                // 324.2.
                var offset = 0f;
                if (cardAOffsetY != 0)
                {
                    offset = -0.6f;
                }
                cardA1.localPosition = new Vector3(0, 340.8f - cardAOffsetY + offset, 0);
            }
        }
    }

    /// <summary>
    /// Value passed to SizeToFit for the four title images. It is 2 unless info.json supplies
    /// textscale.
    /// </summary>
    private float textureDecreaseSize = 2f;

    /// <summary>
    /// Moves root to x 9999 so nothing shows while Start loads the first page. Start moves it back
    /// to the origin at the end. The background music loops at half volume.
    /// </summary>
    void Awake()
    {
        Debug.Log(flipGameFolder);
        GameObject.Find("root").transform.localPosition = new Vector3(9999, 0, 0);
        SoundMgr.PlayBGSound("flipgame/" + flipGameFolder + "/bgm", true);
        SoundMgr.bgSoundSource.volume = 0.5f;
    }

    /// <summary>
    /// Coroutine. The pay-info request is asynchronous, while info.json and the first page's images
    /// are awaited in order before the root is shown.
    /// </summary>
    IEnumerator Start()
    {
        // Caches the pay info that Purchase pays with.
        UniRx.ObservableWWW.Get("https://api.flipcards.example/v1/alipay/pay?bundle=com.example.family")
            .Subscribe(
                (data) =>
                {
                    // The response is parsed as JSON. Only status_code 0 replaces PayInfo.Info.
                    // Any other code leaves it unchanged, which Purchase then sees.
                    var map = LitJson.JsonMapper.ToObject(data);
                    if ((int)map["status_code"] == 0)
                    {
                        PayInfo.Info = new PayInfo((string)map["result"]["pay_info"]);
                    }
                }
            );
        // The code field lives under QcodeTip. It is looked up here so that CheckSelect and the
        // listeners can use it later even while the tip is hidden.
        codeInputField = QcodeTip.transform.FindChild("Image/codeinput").GetComponent<UnityEngine.UI.InputField>();
        UpdateLock();
        boardAll = GameObject.Find("boardall");
        flipPart0 = GameObject.Find("flippart0").transform;
        flipPart1 = GameObject.Find("flippart1").transform;
        cardA0 = GameObject.Find("carda0").transform;
        cardA1 = GameObject.Find("carda1").transform;

        ani0 = ImageView.Find("animate0");
        ani1 = ImageView.Find("animate1");

        // Captured before the menu is ever moved. menuback, cover and page selection all slide the
        // menu back to this position.
        menuStartPos = menuScrollRect.localPosition;
        Debug.Log(StreamingAssetsPath.path + "/flipgame/" + flipGameFolder + "/info.json");
        WWW www = new WWW(StreamingAssetsPath.path + "/flipgame/" + flipGameFolder + "/info.json");
        yield return www;
        // pageCount limits nextButtonPressed. The last page index is pageCount - 1.
        pageInfo = JSON.JsonDecode(www.text);
        pageCount = pageInfo["pagecount"].ToInt();

        if (pageInfo.ContainsKey("textscale"))
        {
            textureDecreaseSize = pageInfo["textscale"].ToFloat();
        }

        // With currentPage 0 this shows the cover and computes cardAOffsetY before the root comes
        // back into view.
        yield return StartCoroutine(updateImage());
        // The second titles start transparent. Only the first titles fade in after a page change.
        ImageView.Find("title2_cn").opacity = 0;
        ImageView.Find("title2_en").opacity = 0;

        updateButtons();
        GameObject.Find("root").transform.localPosition = new Vector3(0, 0, 0);

    }

    // 点击卡片
    public void pressCard()
    {
        // Finger down on the card. It resets slided so the next drag fades the titles once,
        // silences the running voice sequence, and removes any snap tween still running on the
        // active flip part so the finger takes over mid-animation.
        slided = false;
        StopCoroutine("_playWord");
        if (pageInfo["fliptype"][currentPage].ToInt() == 0)
        {
            SWAnimator.RemoveAnimation(flipPart0);
        }
        else if (pageInfo["fliptype"][currentPage].ToInt() == 1)
        {
            SWAnimator.RemoveAnimation(flipPart1);
        }
    }
    bool slided = false;
    // 手指滑动
    public void slide(Button bu)
    {
        // Each drag step adds half the vertical slide offset. For example, an offset of -40 moves
        // the angle by -20. The clamp keeps fliptype 0 in [-180, 0] and fliptype 1 in [0, 180].
        // Each clamping assignment runs the setter again.
        angle += bu.slideOffset.y / 2;
        int index = pageInfo["fliptype"][currentPage].ToInt();
        if (index == 0)
        {
            if (angle < -180f)
                angle = -180;
            else if (angle > 0f)
                angle = 0;
        }
        else if (index == 1)
        {
            if (angle > 180f)
                angle = 180;
            else if (angle < 0f)
                angle = 0;
        }
        // The page's frame animation stops as soon as the card is dragged.
        stopAnimation();
        // slided makes the four title fade-outs start only on the first drag step after each
        // press.
        if (!slided)
        {
            slided = true;
            SWAnimator.AlphaFadeTo("title1_cn", 0, 0.3f, false, AnimatorEaseType.Linear);
            SWAnimator.AlphaFadeTo("title1_en", 0, 0.3f, false, AnimatorEaseType.Linear);
            SWAnimator.AlphaFadeTo("title2_cn", 0, 0.3f, false, AnimatorEaseType.Linear);
            SWAnimator.AlphaFadeTo("title2_en", 0, 0.3f, false, AnimatorEaseType.Linear);
        }
        SWAnimator.AlphaFadeTo("shadow" + index, 1f, 0.3f, false, AnimatorEaseType.Linear);
    }
    // 放开卡片
    public void releaseCard()
    {
        // The snap direction is taken from the y Euler angle that Unity reports, not from the
        // angle field. A rotation about x past 90 degrees is reported with y 180. So at angle -60,
        // y is 0 and the card snaps back to 0 with title 1. At -120, y is 180 and it snaps to -180
        // with title 2.
        if (pageInfo["fliptype"][currentPage].ToInt() == 0)
        {
            if (flipPart0.transform.localEulerAngles.y < 45)
            {
                SWAnimator.DoAnimation(this, "angle", 0, 0.3f, AnimatorEaseType.AnimationCurve);
                showTitles(1);
                // Started by name, with the title index as the argument. The same index later
                // chooses the voice lines.
                StartCoroutine("tryPlayWordAndAnimation", 1);
            }
            else
            {
                SWAnimator.DoAnimation(this, "angle", -180, 0.3f, AnimatorEaseType.AnimationCurve);
                showTitles(2);
                StartCoroutine("tryPlayWordAndAnimation", 2);
            }
        }
        else if (pageInfo["fliptype"][currentPage].ToInt() == 1)
        {
            // Mirror of the fliptype 0 case: past vertical (y 180) the card snaps open to 180,
            // otherwise it snaps shut to 0.
            if (flipPart1.transform.localEulerAngles.y > 45)
            {
                SWAnimator.DoAnimation(this, "angle", 180, 0.3f, AnimatorEaseType.AnimationCurve);
                showTitles(2);
                StartCoroutine("tryPlayWordAndAnimation", 2);
            }
            else
            {
                SWAnimator.DoAnimation(this, "angle", 0, 0.3f, AnimatorEaseType.AnimationCurve);
                showTitles(1);
                StartCoroutine("tryPlayWordAndAnimation", 1);
            }
        }
    }
    /// <summary>
    /// Cross-fades the two title pairs over 0.3 s. 1 shows the first pair and 2 the second. Any
    /// other value changes nothing.
    /// </summary>
    private void showTitles(int titleIndex)
    {
        if (titleIndex == 1)
        {
            SWAnimator.AlphaFadeTo("title2_cn", 0, 0.3f, false, AnimatorEaseType.Linear);
            SWAnimator.AlphaFadeTo("title2_en", 0, 0.3f, false, AnimatorEaseType.Linear);
            SWAnimator.AlphaFadeTo("title1_cn", 1, 0.3f, false, AnimatorEaseType.Linear);
            SWAnimator.AlphaFadeTo("title1_en", 1, 0.3f, false, AnimatorEaseType.Linear);
        }
        else if (titleIndex == 2)
        {
            SWAnimator.AlphaFadeTo("title2_cn", 1, 0.3f, false, AnimatorEaseType.Linear);
            SWAnimator.AlphaFadeTo("title2_en", 1, 0.3f, false, AnimatorEaseType.Linear);
            SWAnimator.AlphaFadeTo("title1_cn", 0, 0.3f, false, AnimatorEaseType.Linear);
            SWAnimator.AlphaFadeTo("title1_en", 0, 0.3f, false, AnimatorEaseType.Linear);
        }
    }
    // 说出提示文字，如果卡片已经摊开
    IEnumerator tryPlayWordAndAnimation(int wordIndex)
    {
        // Frame loading starts at once and runs in parallel. The 0.31 s wait just outlasts the 0.3
        // s snap tween.
        StartCoroutine("loadAnimationImages");
        yield return new WaitForSeconds(0.31f);
        // The voice plays only if the angle settled within 1 degree of 0, 180 or -180. For
        // example, -179.5 gives |angle + 180| = 0.5 and plays, while a card grabbed again mid-snap
        // stays silent.
        if (Mathf.Abs(angle) < 1 || Mathf.Abs(angle - 180) < 1 || Mathf.Abs(angle + 180) < 1)
            playWord(wordIndex);
    }
    // 播放动画
    void playAnimation()
    {
        // An empty list means no frame files were found for this page, so nothing plays.
        if (animationImages.Count == 0)
            return;
        // Frames play on animate0 or animate1, whichever matches the fliptype. Their duration and
        // repeat count come from this page's loop entry.
        ImageView animate = ImageView.Find("animate" + pageInfo["fliptype"][currentPage].ToInt());
        animate.PlayImageAnimation(
            animationImages,
            pageInfo["loop"][currentPage]["duration"].ToFloat(),
            pageInfo["loop"][currentPage]["times"].ToInt(),
            ImageLastFrame.Clear, ImageLoopType.ABAB
            );
    }
    // 停止动画
    void stopAnimation()
    {
        // Does nothing when no ImageView has the name.
        if (ImageView.Find("animate" + pageInfo["fliptype"][currentPage].ToInt()) != null)
        {
            ImageView.Find("animate" + pageInfo["fliptype"][currentPage].ToInt()).StopAnimation();
        }
    }
    // 右翻页
    public void nextButtonPressed()
    {
        // Gating. Without the free code and without a purchase, leaving page 3 or later opens the
        // code tip. With the code but no purchase, leaving page 5 or later opens the purchase tip.
        // Otherwise the book advances. Both tips set SWMain.locked until closed.
        if (currentPage < pageCount - 1)
        {
            if (!AppPrefs.GetBool("IsGetFree", false) && currentPage >= 3 && !UnitySecurity.isPurchased)
            {
                SWMain.locked = true;
                QcodeTip.SetActive(true);
                // CheckSelect polls the input focus every 0.2 s after 0.5 s, until backbutton or a
                // correct code cancels it.
                InvokeRepeating("CheckSelect", 0.5f, 0.2f);
                codeInputField.onEndEdit.AddListener(InputEnd);
            }
            else if (!UnitySecurity.isPurchased && currentPage >= 5)
            {
                SWMain.locked = true;
                purchaseTip.SetActive(true);
            }
            else
            {
                stopWordSound();
                SoundMgr.PlaySound("flipgame/shareAudio/page");
                StartCoroutine(moveCard(0, currentPage + 1));
            }
        }
        else
        {
            // Past the last page. The end panel shows, goodtip grows over 1 s and, after another 1
            // s, collapses. Then the panel hides, input unlocks and moveCard(1, 0) returns to the
            // cover.
            SWMain.locked = true;
            bgEnd.SetActive(true);
            SoundMgr.PlaySound("flipgame/shareAudio/audioend");
            SoundMgr.PlaySound("flipgame/shareAudio/great");
            bgEnd.transform.FindChild("star").gameObject.SetActive(true);
            bgEnd.transform.FindChild("goodtip").DOScale(Vector3.one, 1f).OnComplete(() =>
            {
                bgEnd.transform.FindChild("goodtip").DOScale(Vector3.zero, 0f).SetDelay(1f).OnComplete(() =>
                {
                    bgEnd.SetActive(false);
                    bgEnd.transform.FindChild("star").gameObject.SetActive(true);
                    SWMain.locked = false;
                    StartCoroutine(moveCard(1, 0));
                });
            });
        }
    }
    // 左翻页
    public void prevButtonPressed()
    {
        // Nothing happens on the cover. Otherwise the book moves back one page with the backward
        // slide (dir 1).
        if (currentPage > 0)
        {
            stopWordSound();
            SoundMgr.PlaySound("flipgame/shareAudio/page");
            StartCoroutine(moveCard(1, currentPage - 1));
        }
    }

    /// <summary>
    /// Waits for the file from getWWW, then sets it on the named ImageView. Clamp wrap stops the
    /// edges from sampling texels from the opposite edge.
    /// </summary>
    IEnumerator assignTexture(string imageViewName, string name)
    {
        WWW www = getWWW(name);
        yield return www;
        var imgView = ImageView.Find(imageViewName);
        imgView.texture = www.texture;
        imgView.texture.wrapMode = TextureWrapMode.Clamp;
    }
    /// <summary>
    /// For example, with folder familymembers and name "card_2_a.jpg" the path is
    /// StreamingAssetsPath.path + "/flipgame/familymembers/card_2_a.jpg".
    /// </summary>
    WWW getWWW(string name)
    {
        return new WWW(StreamingAssetsPath.path + "/flipgame/" + flipGameFolder + "/" + name);
    }
    /// <summary>
    /// Sets up the scene for currentPage. The cover gets its intro animation, hidden card and
    /// cleared titles. Any other page loads its card faces and titles one after another, so callers
    /// that yield on it see a fully loaded page.
    /// </summary>
    IEnumerator updateImage()
    {
        int index = pageInfo["fliptype"][currentPage].ToInt();
        // The arrows stay hidden until _playWord finishes the open-card voice lines (index 2).
        pre.SetActive(false);
        next.SetActive(false);
        if (currentPage != 0)
        {
            cover.SetActive(false);
            coverButton.SetActive(false);
            ImageView.Find("carda" + index).hidden = false;
            // Leaving the cover the first time reveals the menu button.
            if (menuState == MenuState.none)
            {
                menuState = MenuState.normal;
                menubutton.SetActive(true);
            }

            if (index == 0)
            {
                ani0.gameObject.SetActive(true);
            }
            else
            {
                ani1.gameObject.SetActive(true);
            }
        }
        if (currentPage == 0)
        {
            ImageView.Find("maskend").hidden = true;
            ImageView.Find("masktop").hidden = true;
            cover.SetActive(true);
            // Intro: the cover title rotates from 282 degrees on x back to 0 over 2 s, while the
            // fingertip moves from y -244 down by 209. The cover button becomes active only when
            // the title rotation completes.
            cover.transform.FindChild("title").localEulerAngles = new Vector3(282, 0, 0);
            cover.transform.FindChild("fingertip").localPosition = new Vector3(40, -244, 63);
            cover.transform.FindChild("fingertip").DOBlendableLocalMoveBy(new Vector3(0, -209, 0), 2);
            cover.transform.FindChild("title").DOLocalRotate(new Vector3(0, 0, 0), 2).OnComplete(() =>
            {
                coverButton.SetActive(true);
            });
            ImageView.Find("carda" + index).hidden = true;

            if (index == 0)
            {
                ani0.gameObject.SetActive(false);
            }
            else
            {
                ani1.gameObject.SetActive(false);
            }

            if (menuState != MenuState.none)
            {
                menuState = MenuState.none;
                menubutton.gameObject.SetActive(false);
            }

            // On the cover the flip part and finger button shrink to zero, so there is nothing to
            // drag. updateButtons also disables the slide button there.
            GameObject.Find("flippart0").transform.localScale = Vector3.zero;
            GameObject.Find("fingerbu").transform.localScale = Vector3.zero;
            ImageView.Find("title1_cn").texture = null;
            ImageView.Find("title1_en").texture = null;
            ImageView.Find("title2_cn").texture = null;
            ImageView.Find("title2_en").texture = null;

            ImageView.Find("carda0").CreateMaterial();
            ImageView cardA0 = ImageView.Find("carda0");
            cardA0.SizeToFit(2f);
            // cardAOffsetY is half the gap between 512 and the fitted height. For example, a
            // height of 480 gives 16, placing carda0 at y 341 - 16 = 325. The angle setter reuses
            // the offset on every later page.
            cardAOffsetY = (512 - cardA0.height) / 2;
            cardA0.transform.localPosition = new Vector3(0, 341 - cardAOffsetY, 0);

            SoundMgr.PlaySound("flipgame/" + flipGameFolder + "/title");
        }
        else
        {
            // angle = 0 closes the active card and places its face card through the setter before
            // the new textures arrive.
            SWAnimator.ScaleTo("fingerbu", Vector3.one, 0.3f, AnimatorEaseType.EaseOutBack);
            angle = 0;
            GameObject.Find("flippart0").transform.localScale = Vector3.one;
            stopAnimation();
            var cardA = ImageView.Find("carda" + index);
            cardA.CreateMaterial();
            // Files follow card_<page>_a/b/c.jpg and word_<page>_<1|2>_<cn|en>.png. For example,
            // page 3 loads card_3_a.jpg through word_3_2_en.png. Each load is awaited before the
            // next starts.
            yield return StartCoroutine(assignTexture("carda" + index, "card_" + currentPage + "_a.jpg"));
            cardA.SizeToFit(2f);
            ImageView.Find("cardb" + index).CreateMaterial();
            yield return StartCoroutine(assignTexture("cardb" + index, "card_" + currentPage + "_b.jpg"));

            ImageView.Find("cardc" + index).CreateMaterial();
            yield return StartCoroutine(assignTexture("cardc" + index, "card_" + currentPage + "_c.jpg"));

            yield return StartCoroutine(assignTexture("title1_cn", "word_" + currentPage + "_1_cn.png"));
            ImageView.Find("title1_cn").SizeToFit(textureDecreaseSize);
            yield return StartCoroutine(assignTexture("title1_en", "word_" + currentPage + "_1_en.png"));
            ImageView.Find("title1_en").SizeToFit(textureDecreaseSize);
            yield return StartCoroutine(assignTexture("title2_cn", "word_" + currentPage + "_2_cn.png"));
            ImageView.Find("title2_cn").SizeToFit(textureDecreaseSize);
            yield return StartCoroutine(assignTexture("title2_en", "word_" + currentPage + "_2_en.png"));
            ImageView.Find("title2_en").SizeToFit(textureDecreaseSize);

            // Clearing the list makes loadAnimationImages fetch this page's frames on its next run
            // instead of reusing the previous page's.
            animationImages = null;

            // Page 1 triggers the drag guide. guidePlayed limits it to once per scene instance.
            if (currentPage == 1)
                guideButtonPressed();
            // Releases the textures the replaced page no longer uses.
            Resources.UnloadUnusedAssets();
        }
    }

    private void updateButtons()
    {
        Button.Find("slidebutton").buttonEnabled = currentPage != 0;
    }
    /// <summary>
    /// null means the current page's frames have not been loaded. An empty list means loading found
    /// none.
    /// </summary>
    private ArrayList animationImages;
    IEnumerator loadAnimationImages()
    {
        // Fetches animate_<page>_1.jpg, _2.jpg and so on until a request errors or returns no
        // texture. For example, with files 1 to 4 present, the request for 5 fails and four frames
        // remain.
        if (animationImages == null)
        {
            animationImages = new ArrayList();
            int i = 1;
            while (true)
            {
                WWW www = getWWW("animate_" + currentPage + "_" + i + ".jpg");
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                    break;

                Texture2D tex = www.texture;
                if (tex)
                {
                    tex.wrapMode = TextureWrapMode.Clamp;
                    animationImages.Add(tex);
                    // The first frame positions the animation view at this page's location y and
                    // sizes it to half the frame's pixels. For example, 512x384 becomes 256x192.
                    if (i == 1)
                    {
                        ImageView animate = ImageView.Find("animate" + pageInfo["fliptype"][currentPage].ToInt());
                        Vector3 pos = animate.transform.localPosition;
                        pos.y = pageInfo["location"][currentPage].ToFloat();
                        animate.transform.localPosition = pos;
                        animate.width = ((Texture2D)animationImages[0]).width / 2f;
                        animate.height = ((Texture2D)animationImages[0]).height / 2f;
                    }
                }
                else
                    break;

                i++;
            }
        }
    }

    /// <summary>
    /// Changes to page pnum. dir 0 slides the board left (-653) for forward paging, and any other
    /// value slides it right (+653). A copy of the old board stays on screen in boardbg2 while the
    /// real board is reloaded and parented under boardbg&lt;dir&gt;. After 0.3 s the copy is
    /// destroyed and the real board returns to boardbg2.
    /// </summary>
    IEnumerator moveCard(int dir, int pnum)
    {
        int flipIndex = pageInfo["fliptype"][currentPage].ToInt();
        // (flipIndex + 1) % 2 picks the other board: 0 gives 1 and 1 gives 0. That board is hidden
        // during the transition.
        GameObject.Find("flipboard" + ((flipIndex + 1) % 2)).transform.localScale = Vector3.zero;
        GameObject currentBoard = GameObject.Find("flipboard" + flipIndex);
        GameObject currentCard = (GameObject)Instantiate(currentBoard);
        // The copy's named children are renamed to "xxx" so that name lookups such as
        // GameObject.Find("carda0") cannot land on the copy instead of the live board.
        currentCard.transform.FindChild("carda" + flipIndex).name = "xxx";
        currentCard.transform.FindChild("flippart" + flipIndex).FindChild("cardb" + flipIndex).name = "xxx";
        currentCard.transform.FindChild("flippart" + flipIndex).FindChild("cardc" + flipIndex).name = "xxx";
        currentCard.transform.FindChild("flippart" + flipIndex).FindChild("shadow" + flipIndex).name = "xxx";
        currentCard.transform.parent = GameObject.Find("boardbg2").transform;
        currentCard.transform.localPosition = currentBoard.transform.localPosition;
        currentBoard.transform.localScale = Vector3.zero;

        // From here on, every pageInfo lookup refers to the new page. flipIndex is reread because
        // the new page may use the other flip type.
        currentPage = pnum;
        flipIndex = pageInfo["fliptype"][currentPage].ToInt();
        GameObject nextCard = GameObject.Find("flipboard" + flipIndex);
        ImageView.Find("title1_cn").opacity = 0;
        ImageView.Find("title1_en").opacity = 0;
        ImageView.Find("title2_cn").opacity = 0;
        ImageView.Find("title2_en").opacity = 0;
        yield return StartCoroutine(updateImage());
        // The live board scale that updatePosition sets again after the slide.
        nextCard.transform.localScale = Vector3.one * 1.332043f;
        if (dir == 0)
        {
            nextCard.transform.parent = GameObject.Find("boardbg" + dir).transform;
            SWAnimator.MoveTo(boardAll.transform, new Vector3(-653, 0, 0), 0.3f, AnimatorEaseType.AnimationCurve);
        }
        else
        {
            nextCard.transform.parent = GameObject.Find("boardbg" + dir).transform;
            SWAnimator.MoveTo(boardAll.transform, new Vector3(653, 0, 0), 0.3f, AnimatorEaseType.AnimationCurve);
        }
        if (flipIndex == 0)
        {
            nextCard.transform.localPosition = new Vector3(-3, -108, -1);
        }
        else
        {
            nextCard.transform.localPosition = new Vector3(-3, -108, -1);
        }

        // The 0.05 s and 0.25 s waits add up to the 0.3 s board slide, so the copy is destroyed
        // just as the slide ends. The masks reappear early on any page except the cover.
        ImageView.Find("shadow" + flipIndex).opacity = 1;
        yield return new WaitForSeconds(0.05f);
        if (currentPage != 0)
        {
            ImageView.Find("maskend").hidden = false;
            ImageView.Find("masktop").hidden = false;
        }
        yield return new WaitForSeconds(0.25f);
        DestroyImmediate(currentCard);
        updatePosition();
        // Only the first titles fade in, from 0 to 1. The second pair stays at the opacity of 0
        // set above until releaseCard shows it.
        SWAnimator.AlphaFadeTo("title1_cn", 0, 1, 0.3f, false, AnimatorEaseType.Linear);
        SWAnimator.AlphaFadeTo("title1_en", 0, 1, 0.3f, false, AnimatorEaseType.Linear);
        boardAll.transform.localPosition = Vector3.zero;
        // The closed-card voice lines (index 1) play on every page except the cover.
        if (currentPage != 0)
            playWord(1);

        updateButtons();
    }

    /// <summary>
    /// Returns the live board to boardbg2 at its resting scale and position, then places the four
    /// titles from this page's entries.
    /// </summary>
    void updatePosition()
    {
        int flipIndex = pageInfo["fliptype"][currentPage].ToInt();
        GameObject nextCard = GameObject.Find("flipboard" + flipIndex);
        nextCard.transform.parent = GameObject.Find("boardbg2").transform;
        nextCard.transform.localScale = Vector3.one * 1.332043f;
        if (flipIndex == 0)
        {
            nextCard.transform.localPosition = new Vector3(-3, -108, -1);
        }
        else
        {
            nextCard.transform.localPosition = new Vector3(-3, -108, -1);
        }
        try
        {
            // Each title entry is an "x,y,z" string. For example, "12,-30.5,0" gives (12, -30.5,
            // 0). A missing entry, a short list or a bad number throws. The empty catch swallows
            // it, leaving that title and the ones after it where they were.
            string[] title1 = pageInfo["title1_cn"][currentPage].ToString().Split(',');
            string[] title1_en = pageInfo["title1_en"][currentPage].ToString().Split(',');
            string[] title2 = pageInfo["title2_cn"][currentPage].ToString().Split(',');
            string[] title2_en = pageInfo["title2_en"][currentPage].ToString().Split(',');

            GameObject.Find("title1_cn").transform.localPosition = new Vector3(float.Parse(title1[0]), float.Parse(title1[1]), float.Parse(title1[2]));
            GameObject.Find("title1_en").transform.localPosition = new Vector3(float.Parse(title1_en[0]), float.Parse(title1_en[1]), float.Parse(title1_en[2]));
            GameObject.Find("title2_cn").transform.localPosition = new Vector3(float.Parse(title2[0]), float.Parse(title2[1]), float.Parse(title2[2]));
            GameObject.Find("title2_en").transform.localPosition = new Vector3(float.Parse(title2_en[0]), float.Parse(title2_en[1]), float.Parse(title2_en[2]));
        }
        catch
        {
        }

    }
    /// <summary>
    /// Started by name because StopCoroutine(string) only stops coroutines started by that name.
    /// Stopping first keeps a single voice sequence running.
    /// </summary>
    void playWord(int wordIndex)
    {
        StopCoroutine("_playWord");
        StartCoroutine("_playWord", wordIndex);
    }
    void stopWordSound()
    {
        SoundMgr.StopAllEffectSounds();
        StopCoroutine("_playWord");
    }
    /// <summary>
    /// Plays voice_&lt;page&gt;_&lt;inx&gt;_en, waits its length, then plays the _cn clip and waits
    /// again. Only the open-card sequence (inx 2) goes on to play the page effect, the frame
    /// animation and the arrows. So the arrows appear only after the card has been opened and
    /// heard.
    /// </summary>
    IEnumerator _playWord(int inx)
    {
        SoundMgr.StopAllEffectSounds();
        AudioClip ac = SoundMgr.PlaySound("flipgame/" + flipGameFolder + "/voice_" + currentPage + "_" + inx + "_en");
        yield return new WaitForSeconds(ac.length);
        ac = SoundMgr.PlaySound("flipgame/" + flipGameFolder + "/voice_" + currentPage + "_" + inx + "_cn");
        yield return new WaitForSeconds(ac.length);
        if (inx == 2)
        {
            SoundMgr.PlaySound("flipgame/" + flipGameFolder + "/effect_" + currentPage);
            playAnimation();
            pre.SetActive(true);
            next.SetActive(true);
        }
    }

    // 播放指导动画
    IEnumerator playGuideAnimation(int t)
    {
        // Both guides start from rotation (1,1,1) and scale 1. t 0 moves the finger to the bottom,
        // tilts and shrinks it, then moves it to the top. t 1 does the reverse. Either way the
        // finger then fades and is parked at its off-card position.
        Vector3 topPosition = new Vector3(-14.10913f, 177.7659f, -430.6859f);
        Vector3 bottomPosition = new Vector3(-14.10913f, -165.7381f, -430.6859f);
        // 滑动手指指导
        ImageView.Find("finger").opacity = 1;
        ImageView.Find("finger").transform.localEulerAngles = Vector3.one;
        ImageView.Find("finger").transform.localScale = Vector3.one;
        if (t == 0)
        {
            SWAnimator.MoveTo("finger", bottomPosition, 0.7f, AnimatorEaseType.AnimationCurve);
            yield return new WaitForSeconds(0.7f);
            SWAnimator.RotateTo("finger", new Vector3(25, 5.010422f, 1.515504f), 0.5f, AnimatorEaseType.AnimationCurve);
            SWAnimator.ScaleTo("finger", new Vector3(0.9f, 0.9f, 0.9f), 0.5f, AnimatorEaseType.AnimationCurve);
            yield return new WaitForSeconds(0.5f);
            SWAnimator.MoveTo("finger", topPosition, 0.7f, AnimatorEaseType.AnimationCurve);
            SWAnimator.RotateTo("finger", Vector3.one, 0.7f, AnimatorEaseType.AnimationCurve);
            yield return new WaitForSeconds(0.7f);
            SWAnimator.AlphaFadeTo("finger", 0, 0.5f, false, AnimatorEaseType.Linear);
            yield return new WaitForSeconds(0.5f);
        }
        else
        {
            SWAnimator.MoveTo("finger", topPosition, 0.7f, AnimatorEaseType.AnimationCurve);
            yield return new WaitForSeconds(0.7f);
            SWAnimator.RotateTo("finger", new Vector3(6.0538f, 13.02488f, 4.363898f), 0.5f, AnimatorEaseType.AnimationCurve);
            SWAnimator.ScaleTo("finger", new Vector3(0.9f, 0.9f, 0.9f), 0.5f, AnimatorEaseType.AnimationCurve);
            yield return new WaitForSeconds(0.5f);
            SWAnimator.MoveTo("finger", bottomPosition, 0.7f, AnimatorEaseType.AnimationCurve);
            SWAnimator.RotateTo("finger", Vector3.one, 0.7f, AnimatorEaseType.AnimationCurve);
            yield return new WaitForSeconds(0.7f);
            SWAnimator.AlphaFadeTo("finger", 0, 0.5f, false, AnimatorEaseType.Linear);
            yield return new WaitForSeconds(0.5f);
        }
        GameObject.Find("finger").transform.localPosition = new Vector3(273.7171f, -524.6025f, -430.6859f);
    }

    bool guidePlayed = false;
    /// <summary>
    /// Runs once per scene instance. An even fliptype with the angle above -90, or an odd one above
    /// 90, plays guide 1. Otherwise guide 0 plays. For example, fliptype 0 at angle 0 gives guide
    /// 1.
    /// </summary>
    public void guideButtonPressed()
    {
        if (guidePlayed)
            return;
        guidePlayed = true;
        // 执行一次滑动指导
        if (pageInfo["fliptype"][currentPage].ToInt() % 2 == 0 && angle > -90f ||
            pageInfo["fliptype"][currentPage].ToInt() % 2 == 1 && angle > 90f)
            StartCoroutine(playGuideAnimation(1));
        else
            StartCoroutine(playGuideAnimation(0));
    }

    /// <summary>
    /// Draws a GUILayout text field holding the object's y position and writes any number typed
    /// into it back. GUILayout calls only work inside OnGUI. A parse failure or missing object is
    /// swallowed by the empty catch.
    /// </summary>
    void adjustCard(string name)
    {
        try
        {
            GameObject go = GameObject.Find(name);
            float y = float.Parse(GUILayout.TextField(go.transform.localPosition.y + string.Empty, GUILayout.Height(100)));
            Vector3 pos = go.transform.localPosition;
            pos.y = y;
            go.transform.localPosition = pos;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Set on the cover by updateImage and read by the angle setter.
    /// </summary>
    float cardAOffsetY = 0f;

    /// <summary>
    /// Overlay with the free-code input field. Several paths open it, and backbutton or a correct
    /// code closes it.
    /// </summary>
    public GameObject QcodeTip;
    public GameObject purchaseTip;

    /// <summary>
    /// Page arrows. updateImage hides them and _playWord shows them once the open-card voice lines
    /// finish.
    /// </summary>
    public GameObject pre;
    public GameObject next;
    public GameObject coverButton;
    public GameObject cover;

    public Transform menuScrollRect;
    public GameObject menubutton;
    public GameObject bgEnd;
    UnityEngine.UI.InputField codeInputField;

    private Vector3 menuStartPos;
    private ImageView ani0;
    private ImageView ani1;

    /// <summary>
    /// Routes button clicks by name. Any name not matched below is parsed as a page number, so a
    /// non-numeric name throws FormatException in the last branch.
    /// </summary>
    public void OnButtonClick(string name)
    {
        if (name == "menubutton")
        {
            // The state becomes show only when the slide-in completes, so menuback is ignored
            // while the menu is still moving. Input stays locked until menuback finishes.
            if (menuState == MenuState.normal)
            {
                SWMain.locked = true;
                menuScrollRect.gameObject.SetActive(true);
                SoundMgr.PlaySound("flipgame/shareAudio/left");
                menuScrollRect.DOLocalMove(new Vector3(0, 0, 0), 0.4f).SetEase(Ease.InCirc).OnComplete(() =>
                {
                    menuState = MenuState.show;
                });
            }
        }
        else if (name == "menuback")
        {
            if (menuState == MenuState.show)
            {
                SoundMgr.PlaySound("flipgame/shareAudio/left2");
                menuScrollRect.DOLocalMove(menuStartPos, 0.4f).OnComplete(() =>
                {
                    SWMain.locked = false;
                    menuState = MenuState.normal;
                    menuScrollRect.gameObject.SetActive(false);
                });
            }
        }
        else if (name == "backbutton")
        {
            QcodeTip.SetActive(false);
            CancelInvoke("CheckSelect");
            // The lock is released only when the menu is closed. With the menu open it stays
            // locked for the menu.
            if (menuState == MenuState.normal)
            {
                SWMain.locked = false;
            }
        }
        else if (name == "cover")
        {
            SoundMgr.PlaySound("flipgame/shareAudio/click");
            // Slides the menu back, then unlocks and goes to the cover with the backward slide.
            menuState = MenuState.normal;
            menuScrollRect.DOLocalMove(menuStartPos, 0.4f).OnComplete(() =>
            {
                SWMain.locked = false;
                stopWordSound();
                StartCoroutine(moveCard(1, 0));
                menuScrollRect.gameObject.SetActive(false);
            });
        }
        else if (name == "purchase")
        {
            Purchase();
        }
        else if (name == "restorepurchase")
        {
            RestorePurchase();
        }
        else if (name == "GetFreeCard")
        {
            QcodeTip.SetActive(true);
            InvokeRepeating("CheckSelect", 0.5f, 0.2f);
            codeInputField.onEndEdit.AddListener(InputEnd);
        }
        else if (name == "purchaseTipBack")
        {
            if (menuState == MenuState.normal)
            {
                SWMain.locked = false;
            }
            purchaseTip.SetActive(false);
        }
        // 播放一张卡片的动画
        else
        {
            SoundMgr.PlaySound("flipgame/shareAudio/click");
            // GameObject.Find only finds active objects, so a page counts as unlocked when its
            // lock child is inactive or missing. For example, "7" with an active lock opens the
            // purchase tip, while "4" with an active lock opens the code tip.
            if (GameObject.Find("cover" + int.Parse(name) + "/lock") == null)
            {
                menuState = MenuState.normal;
                menuScrollRect.DOLocalMove(menuStartPos, 0.4f).OnComplete(() =>
                {
                    SWMain.locked = false;
                    stopWordSound();
                    StartCoroutine(moveCard(0, int.Parse(name)));
                    menuScrollRect.gameObject.SetActive(false);
                });
            }
            else if (int.Parse(name) <= 5)
            {
                QcodeTip.SetActive(true);
                InvokeRepeating("CheckSelect", 0.5f, 0.2f);
                codeInputField.onEndEdit.AddListener(InputEnd);
            }
            else
            {
                purchaseTip.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Runs when editing of the code field ends. Only an exact match with the fixed code does
    /// anything. It hides the locks on cover4 and cover5, stores IsGetFree, closes the tip, unlocks
    /// input unless the menu is open, and removes the "free" entry. Any other text leaves the tip
    /// open.
    /// </summary>
    private void InputEnd(string str = "")
    {
        if (str == "FREE_CARD_CODE_PLACEHOLDER")
        {
			Belvator.AndroidBridge.AndroidToastUtil.Instance.MakeToast("激活成功",Belvator.AndroidBridge.AndroidToastUtil.Duration.LENGTH_SHORT);
            for (var i = 4; i <= 5; i++)
            {
                menuScrollRect.FindChild("ScrollRect/Grid/cover" + i + "/lock").gameObject.SetActive(false);
            }
            AppPrefs.SetBool("IsGetFree", true);
            CancelInvoke("CheckSelect");
            QcodeTip.SetActive(false);
            if (menuState != MenuState.show)
            {
                SWMain.locked = false;
            }
            DestroyImmediate(menuScrollRect.transform.FindChild("ScrollRect/Grid/free").gameObject);
        }
    }

    /// <summary>
    /// Polled while the code tip is open. It raises the field's parent 276 units while the field
    /// has focus and returns it to 0 otherwise.
    /// </summary>
    private void CheckSelect()
    {
        if (codeInputField != null)
        {
            if (codeInputField.isFocused)
            {
                codeInputField.transform.parent.localPosition = new Vector3(0, 276, 0);
            }
            else
            {
                codeInputField.transform.parent.localPosition = new Vector3(0, 0, 0);
            }
        }
    }

    /// <summary>
    /// 内购
    /// </summary>
    public void Purchase()
    {
        // Shows a no-network toast only when no pay info is cached and the device is offline.
        // Otherwise it passes PayInfo.Info's pay info to the Android payment bridge.
        if (PayInfo.Info == null && Application.internetReachability == NetworkReachability.NotReachable)
        {
			Belvator.AndroidBridge.AndroidToastUtil.Instance.MakeToast("您好像没有开启网络功能，请打开WIFI或3G/4G",Belvator.AndroidBridge.AndroidToastUtil.Duration.LENGTH_SHORT);
        }
        else
        {
            Belvator.AndroidBridge.AndroidAlipayPay.Instance.pay(PayInfo.Info.payInfo);
        }

    }
    /// <summary>
    /// 恢复购买
    /// </summary>
    public void RestorePurchase()
    {
        // An offline device gets the toast and nothing else.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
			Belvator.AndroidBridge.AndroidToastUtil.Instance.MakeToast("您好像没有开启网络功能，请打开WIFI或3G/4G",Belvator.AndroidBridge.AndroidToastUtil.Duration.LENGTH_SHORT);
           return;
        }

        // Auth info is fetched once and cached. Status 0 stores it and logs in. 10001 (no bundle
        // parameter) and 10002 (no product for the bundle) show toasts. Other codes do nothing.
        // Later calls log in with the cached value directly.
        if (AuthInfo.Info == null)
        {
            UniRx.ObservableWWW.Get("https://api.flipcards.example/v1/alipay/auth?bundle=com.example.family")
                .Subscribe(
                    (data) =>
                    {
                        var map = LitJson.JsonMapper.ToObject(data);
                        var statusCode = (int)map["status_code"];
                        if (statusCode == 0)
                        {
                            var result = (string)map["result"]["auth_info"];
                            AuthInfo.Info = new AuthInfo(result);
                            Belvator.AndroidBridge.AndroidAlipayAuth.Instance.login(AuthInfo.Info.authInfo);
                        }
                        else if (statusCode == 10001)
                        {
                            Belvator.AndroidBridge.AndroidToastUtil.Instance.MakeToast("没有提供bundle查询参数", Belvator.AndroidBridge.AndroidToastUtil.Duration.LENGTH_SHORT);
                        }
                        else if (statusCode == 10002)
                        {
                            Belvator.AndroidBridge.AndroidToastUtil.Instance.MakeToast("没有此bundle对应的产品信息", Belvator.AndroidBridge.AndroidToastUtil.Duration.LENGTH_SHORT);
                        }
                    }
                );
        }
        else
        {
            Belvator.AndroidBridge.AndroidAlipayAuth.Instance.login(AuthInfo.Info.authInfo);
        }
    }

    /// <summary>
    /// Runs in Start to hide the lock icons on menu entries. Unpurchased with the free code, it
    /// unlocks grid children 7 and 8 and removes "free". Purchased, it unlocks children 7 up to the
    /// second-to-last, so 7 to 10 for 12 children, and removes "free". Otherwise nothing changes.
    /// </summary>
    private void UpdateLock()
    {
        var trans = menuScrollRect.FindChild("ScrollRect/Grid");
        if (!UnitySecurity.isPurchased)
        {
            if (AppPrefs.GetBool("IsGetFree", false))
            {
                for (var i = 7; i <= 8; i++)
                {
                    trans.GetChild(i).FindChild("lock").gameObject.SetActive(false);
                }
                DestroyImmediate(trans.transform.FindChild("free").gameObject);
            }
        }
        else
        {
            for (var i = 7; i < trans.childCount - 1; i++)
            {
                trans.GetChild(i).FindChild("lock").gameObject.SetActive(false);
            }
            DestroyImmediate(trans.transform.FindChild("free").gameObject);
        }
    }
}
