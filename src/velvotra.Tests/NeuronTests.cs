/*
 * Tests single jNeurons outside the game, putting potential in through Yoyaku and YoyakuAdd and
 * stepping Update with a FixedRandom. The constructor runs before each test and resets the statics
 * that other tests change.
 */
using Microsoft.Xna.Framework;
using Cmn;
using Xunit;

namespace velvotra.Tests
{
    public class NeuronTests
    {
        FixedRandom rand = new FixedRandom();

        public NeuronTests()
        {
            jNeuron.More = 0;
            jNeuron.NoisePow = 0;
            jNeuron.HakkaCntMax = 3;
        }

        jNeuron Charged(float potential)
        {
            jNeuron n = new jNeuron();
            n.Yoyaku = potential;
            n.YoyakuAdd();
            return n;
        }

        [Fact]
        public void FiresAtTheThresholdThenStaysLitForHakkaCntMaxSteps()
        {
            jNeuron below = Charged(jNeuron.HakkaSikii - 0.01f);
            below.Update(0, rand);
            Assert.False(below.HakkaF);
            Assert.Equal(Color.Black, below.Col);

            jNeuron n = Charged(jNeuron.HakkaSikii);
            n.Update(0, rand);
            Assert.True(n.HakkaF);
            // Trace: firing sets the lit count to 3; the next two updates count it down to 2 and 1
            // without firing, even with 2 more queued each time; the third goes black, and the one
            // after fires on the stored 4.
            for (int step = 1; step < 3; step++)
            {
                n.Yoyaku = 2;
                n.YoyakuAdd();
                n.Update(0, rand);
                Assert.False(n.HakkaF);
                Assert.NotEqual(Color.Black, n.Col);
            }
            n.Update(0, rand);
            Assert.False(n.HakkaF);
            Assert.Equal(Color.Black, n.Col);
            n.Update(0, rand);
            Assert.True(n.HakkaF);
        }

        [Fact]
        public void NoiseChargesAndLeakDrains()
        {
            jNeuron n = Charged(0.9f);
            jNeuron.NoisePow = 0.2f;
            rand.Double = 0.5;
            n.Update(0, rand);
            Assert.True(n.HakkaF);

            n = Charged(1.5f);
            jNeuron.NoisePow = 0;
            // Leak is applied before the threshold test: 1.5 - 1.5 × 0.5 = 0.75, which stays below
            // 1.
            jNeuron.More = 0.5f;
            n.Update(0, rand);
            Assert.False(n.HakkaF);
        }

        [Fact]
        public void LitNeuronShowsTheHueItIsHandedAndFades()
        {
            jNeuron n = Charged(jNeuron.HakkaSikii);
            // At the full count, lightness is 0.5, which gives the pure hue 240; at count 2 of 3,
            // lightness is 1/3, so the HSV value is lower.
            n.Update(240, rand);
            Color first = n.Col;
            Assert.Equal(255, first.A);
            Assert.Equal(240, jC.getHSVfromColor(first, 0), 0);
            n.Update(240, rand);
            Assert.True(jC.getHSVfromColor(n.Col, 2) < jC.getHSVfromColor(first, 2));
        }
    }
}
