using DG.Tweening;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// A card move on the board is a DOTween sequence: the card slides with TransformExtensions.DoLocalMoveXY
// (a paused tween that the sequence plays), then a callback hands it to its pile (BoardAnimator).
public class CardMoveTweenTests
{
    [Fact]
    public void CardMoveLandsOnItsDestinationBeforeThePileTakesIt()
    {
        Engine.Reset();
        var card = new GameObject("card").transform;
        card.localPosition = new Vector3(10f, -4f, 7f);
        var destination = new Vector3(123.4f, 56.7f, 0f);
        Vector3? whenHandedOn = null;

        DOTween.Sequence()
            .Append(card.DoLocalMoveXY(destination, 0.35f, Ease.OutCubic))
            .AppendCallback(() => whenHandedOn = card.localPosition);

        Engine.Run(0.2f);
        Assert.Null(whenHandedOn);
        Assert.NotEqual(10f, card.localPosition.x);

        Engine.Run(0.3f);
        Assert.Equal(new Vector3(123.4f, 56.7f, 7f), whenHandedOn);
        Assert.Equal(123.4f, card.localPosition.x);
        Assert.Equal(56.7f, card.localPosition.y);
        Assert.Equal(7f, card.localPosition.z);
        Assert.Empty(Engine.Exceptions);
    }
}
