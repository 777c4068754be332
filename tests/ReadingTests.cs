/*
 * Drives the book through its reading paths and checks the scene after each step: the cover intro,
 * leaving for page 1, turning a card by drag and snapping on release, next and prev, the code tip
 * that opens pages 4 and 5, the purchase tip past page 5, the end of the book and the page menu.
 * Tests assert on the order of printed sounds, on textures and opacities of named images, and on
 * positions of scene objects. Each wait must therefore outlast the animation it checks.
 */
using System;
using UnityEngine;
using Xunit;

public class ReadingTests : BookTest
{
    [Fact]
    public void OpeningTheBookShowsTheCover()
    {
        scene = Book.Build();
        Do("wait 1");
        var title = GameObject.Find("cover/title").transform;
        // One second in, the title is still tilting, so its x angle lies below 360 and has not yet
        // wrapped to 0.
        Assert.InRange(title.localEulerAngles.x, 283, 359);
        Assert.False(Shown("coverButton"));
        Do("wait 1.2");
        // Adding 1 and taking the result mod 360 moves an angle near 0 to about 1, whichever side
        // of the wrap it lands on; 359.95 gives 0.95 and 0.05 gives 1.05.
        Assert.InRange((title.localEulerAngles.x + 1) % 360, 0.9f, 1.1f);
        Assert.True(Shown("coverButton"));
        AssertInOrder(Printed(), "sound: bgm", "StreamingAssets/flipgame/familymembers/info.json", "sound: title");
        Assert.True(SoundMgr.bgSoundSource.loop);
        Assert.Equal(0.5f, SoundMgr.bgSoundSource.volume);
        Assert.False(Button.Find("slidebutton").buttonEnabled);
        Assert.Equal(Vector3.zero, GameObject.Find("root").transform.localPosition);

        // The slide button is off on the cover.
        Do("press", "drag -200", "release", "wait 1");
        Assert.Equal(0, scene.angle);
        Assert.DoesNotContain("voice", Printed());
    }

    [Fact]
    public void LeavingTheCoverShowsPageOne()
    {
        Open();
        // Drops the cover's output so the order check sees only what leaving the cover printed.
        Printed();
        Do("next", "wait 2.5");
        AssertInOrder(Printed(), "sound: page", "sound: voice_1_1_en", "sound: voice_1_1_cn");
        Assert.Equal("card_1_a", ImageView.Find("carda0").texture.name);
        Assert.Equal("card_1_c", ImageView.Find("cardc0").texture.name);
        var title = ImageView.Find("title2_en");
        Assert.Equal("word_1_2_en", title.texture.name);
        Assert.Equal((200f, 50f), (title.width, title.height));
        Assert.True(Shown("menubutton"));
        Assert.True(Button.Find("slidebutton").buttonEnabled);
        Assert.Equal(Vector3.zero, GameObject.Find("boardall").transform.localPosition);
        Assert.Equal(new Vector3(273.7171f, -524.6025f, -430.6859f), GameObject.Find("finger").transform.localPosition);
    }

    [Fact]
    public void TurningACardPastNinetyShowsSideTwo()
    {
        Leave();
        Printed();
        Do("press", "drag -100");
        // The angle moves at half the drag: -100 gives -50. The further -300 would pass -180, so
        // the angle is held at -180.
        Assert.Equal(-50, scene.angle);
        Do("drag -300");
        Assert.Equal(-180, scene.angle);
        // At -180 the side-one title has faded out fully.
        Assert.Equal(0, ImageView.Find("title1_cn").opacity);
        Do("release", "wait 1.5");
        AssertInOrder(Printed(), "sound: voice_1_2_en", "sound: voice_1_2_cn", "sound: effect_1");
        Assert.Equal(1, ImageView.Find("title2_cn").opacity);
        Assert.Equal("animate_1_1", ImageView.Find("animate0").texture.name);
        Assert.True(Shown("pre") && Shown("next"));
        Do("wait 0.5");
        // Half a second later the animation shows its next frame.
        Assert.Equal("animate_1_2", ImageView.Find("animate0").texture.name);
    }

    /// <summary>
    /// Each row traces the half-drag rule: -170 on page 1 gives -85 and 170 on page 2 gives 85,
    /// both nearer 0, so side 1. 190 gives 95, past 90, so side 2 and an angle near 180.
    /// </summary>
    [Theory]
    [InlineData(1, -170, 1)]
    [InlineData(2, 170, 1)]
    [InlineData(2, 190, 2)]
    public void ReleaseSnapsToTheSideTheCardIsNearer(int page, float drag, int side)
    {
        Leave();
        // Page 1 is already shown after Leave, so only other pages need the menu.
        if (page != 1)
            Jump(page);
        Printed();
        Flip(drag);
        Assert.Equal(side == 1 ? 0 : 180, Math.Abs(scene.angle), 2);
        Assert.Contains($"sound: voice_{page}_{side}_en", Printed());
        Assert.Equal(1, ImageView.Find($"title{side}_cn").opacity);
        // The next button appears only once the card rests on side two.
        Assert.Equal(side == 2, Shown("next"));
    }

    [Fact]
    public void NextAndPrevTurnPages()
    {
        Open();
        Printed();
        // On the cover, prev does nothing and plays no page sound.
        scene.prevButtonPressed();
        Do("wait 1");
        Assert.DoesNotContain("sound: page", Printed());
        // Page 1 is turned to side two first, because next is shown only there.
        Do("next", "wait 2", "press", "drag -200", "release", "wait 2");
        Printed();
        Do("next", "wait 2.5");
        AssertInOrder(Printed(), "sound: page", "sound: voice_2_1_en");
        Assert.Equal("card_2_a", ImageView.Find("carda1").texture.name);
        // Even pages turn with a positive drag and sit on carda1; odd pages turn with a negative
        // drag and sit on carda0.
        Flip(200);
        Do("prev", "wait 2.5");
        AssertInOrder(Printed(), "sound: page", "sound: voice_1_1_en");
        Assert.Equal("card_1_a", ImageView.Find("carda0").texture.name);
    }

    [Fact]
    public void TheFreeCodeOpensPagesFourAndFive()
    {
        Leave();
        Jump(3);
        Flip(-200);
        Do("next");
        // Next past page 3 opens the code tip and locks input while it is up.
        Assert.True(Shown("QcodeTip") && SWMain.locked);
        Do("focus", "wait 0.6");
        // Focusing the code field slides the tip's image up to y 276.
        Assert.Equal(new Vector3(0, 276, 0), GameObject.Find("QcodeTip/Image").transform.localPosition);
        // A wrong code leaves the tip open and page 4 still locked.
        Do("type 1234");
        Assert.True(Shown("QcodeTip"));
        var grid = scene.menuScrollRect.FindChild("ScrollRect/Grid");
        Assert.True(grid.FindChild("cover4/lock").gameObject.activeSelf);
        // The accepted code unlocks pages 4 and 5 and removes the free item from the menu grid.
        Do("type FREE_CARD_CODE_PLACEHOLDER");
        Assert.Contains("toast: 激活成功", Printed());
        Assert.False(Shown("QcodeTip") || SWMain.locked);
        Assert.False(grid.FindChild("cover4/lock").gameObject.activeSelf || grid.FindChild("cover5/lock").gameObject.activeSelf);
        Assert.Null(grid.FindChild("free"));

        // The code is remembered at the next start.
        Open();
        grid = scene.menuScrollRect.FindChild("ScrollRect/Grid");
        Assert.False(grid.FindChild("cover5/lock").gameObject.activeSelf);
        Assert.True(grid.FindChild("cover6/lock").gameObject.activeSelf);
        Assert.Null(grid.FindChild("free"));
    }

    [Fact]
    public void PastPageFiveThePurchaseTipOpens()
    {
        // Presets the saved flag so page 5 can be reached without going through the code tip.
        AppPrefs.SetBool("IsGetFree", true);
        Leave();
        Jump(4);
        Flip(200);
        Do("next", "wait 2");
        Assert.Equal("card_5_a", ImageView.Find("carda0").texture.name);
        Flip(-200);
        Do("next");
        Assert.True(Shown("purchaseTip") && SWMain.locked);
        Do("click purchaseTipBack");
        Assert.False(Shown("purchaseTip") || SWMain.locked);
    }

    [Fact]
    public void NextOnTheLastPageEndsTheBook()
    {
        // Marks the book as bought so page 6 opens without the purchase tip.
        UnitySecurity.isPurchased = true;
        Leave();
        Jump(6);
        Flip(200);
        Printed();
        Do("next", "wait 0.3");
        AssertInOrder(Printed(), "sound: audioend", "sound: great");
        Assert.True(Shown("bgEnd") && Shown("bgEnd/star"));
        var goodtip = GameObject.Find("goodtip").transform;
        // About 0.3 s in, the good tip is still growing toward full scale.
        Assert.InRange(goodtip.localScale.x, 0.1f, 0.9f);
        Do("wait 0.6");
        Assert.Equal(Vector3.one, goodtip.localScale);
        Do("wait 1.1");
        Assert.False(Shown("bgEnd"));
        // After the end screen goes, xxx carries the last page's card while the board leaves.
        Assert.Equal("card_6_a", ImageView.Find("xxx")?.texture?.name);
        Do("wait 2.4");
        Assert.True(Shown("cover") && Shown("coverButton"));
        // Back on the cover, the page 1 card is hidden.
        Assert.True(ImageView.Find("carda0").hidden);
    }

    [Fact]
    public void TheMenuJumpsToPagesAndTheCover()
    {
        Leave();
        Printed();
        Do("click menubutton", "wait 0.5");
        Assert.Contains("sound: left", Printed());
        Assert.Equal(Vector3.zero, scene.menuScrollRect.localPosition);
        // The menu slides in to x 0 and locks the page while it is open.
        Assert.True(SWMain.locked);
        // The page shown slides out while the other fliptype's board slides in.
        Do("click 2", "wait 0.3");
        // During a jump, xxx holds the outgoing page 1 card.
        Assert.Equal("card_1_a", ImageView.Find("xxx")?.texture?.name);
        Do("wait 2.2");
        Assert.Equal("card_2_a", ImageView.Find("carda1").texture.name);
        Assert.False(Shown("menuScrollRect") || SWMain.locked);
        Do("click menubutton", "wait 0.5", "click menuback", "wait 0.5");
        Assert.Contains("sound: left2", Printed());
        Assert.False(Shown("menuScrollRect") || SWMain.locked);
        // Going back slides the menu out to x -1024 and unlocks the page.
        Assert.Equal(new Vector3(-1024, 0, 0), scene.menuScrollRect.localPosition);
        Do("click menubutton", "wait 0.5", "click cover", "wait 0.3");
        Assert.Equal("card_2_a", ImageView.Find("xxx")?.texture?.name);
        Do("wait 2.2");
        Assert.True(Shown("cover") && !Shown("menubutton"));
    }

    [Fact]
    public void LockedMenuItemsOpenTheirTips()
    {
        Leave();
        // A locked item opens its tip: page 4 the code tip, page 6 the purchase tip. Closing
        // either leaves page 1 showing.
        Do("click menubutton", "wait 0.5", "click 4");
        Assert.True(Shown("QcodeTip"));
        Do("click backbutton", "click 6");
        Assert.False(Shown("QcodeTip"));
        Assert.True(Shown("purchaseTip"));
        Do("click purchaseTipBack");
        Assert.False(Shown("purchaseTip"));
        Assert.Equal("card_1_a", ImageView.Find("carda0").texture.name);
    }
}
