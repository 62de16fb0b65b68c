namespace PcgRandom
{
/// <summary>
/// A PCG random number generator: a 64-bit linear congruential state update
/// with a permuted 32-bit output.
/// </summary>
public class Pcg
{
    public ulong state; // RNG state. All values in the [0..2^64) range are allowed.
    public ulong inc;   // The sequence value controls which RNG sequence (stream) is selected. All values are allowed.

    // Initializes the generator with the default state and sequence.
    public Pcg ()
    {
        Seed (9600629759793949339, 15726070495360670683);
    }

    // Initializes the generator with a state and sequence pair.
    public Pcg (ulong initState, ulong initSeq)
    {
        Seed (initState, initSeq);
    }

    // Seed the rng.  Specified in two parts, state initializer and a sequence selection constant (a.k.a. stream id).
    public void Seed (ulong initState, ulong initSeq)
    {
      this.state = 0U;
      // The increment is forced odd; the LCG step needs an odd increment to reach its full period.
      // Any initSeq is allowed.
      this.inc   = (initSeq << 1) | 1;
      // The state is advanced before and after adding initState, so nearby seeds diverge at once.
      this.Random32 ();
      this.state += initState;
      this.Random32 ();
    }

    // Generate a uniformly distributed 32 bit random number.
    public uint Random32 ()
    {
        ulong savedState = state;
        state            = savedState * (0x5851f42d4c957f2dUL) + inc;
        // Output comes from the old state, and the new state is computed first.
        uint xorShifted   = (uint) (((savedState >> 18) ^ savedState) >> 27);
        // The top 5 bits pick a rotation of 0 to 31.
        int  rotationSize = (int) (savedState >> 59);
        // Masking with 31 makes the left shift 0 when the rotation is 0.
        return (xorShifted >> rotationSize) | (xorShifted << (((int)-rotationSize) & 31));
    }

    // Generate a uniformly distributed number, r, where 0 <= r < bound
    public uint Range32(uint exclusiveBound)
    {
      // Values below the threshold are rejected to avoid bias.
      uint threshold = (uint) ((0x100000000 - exclusiveBound) % exclusiveBound);
      // Threshold is 2^32 mod bound; for bound 3 it is 1, so only 0 is rejected. A bound of 0
      // throws DivideByZeroException.
      while (true) {
        uint value = this.Random32 ();
        if (value >= threshold) {
          return value % exclusiveBound;
        }
      }
    }

    ///  <summary>
    ///  Generates a uniformly distributed random number within a range defined by a minimum
    /// and exclusive bound
    ///  <c>minimum </c>the minimum value
    /// <c>exclusiveBound</c> the beginning of values outside of the range, not included in the range
    ///  <returns>The random value within the defined range.</returns>
    ///  </summary>
    public int Range32 (int minimum, int exclusiveBound)
    {
      // Range32(5, 10) gives range 5 and returns a value from 5 to 9. Equal arguments give range
      // 0, which throws.
      uint range  = (uint) (exclusiveBound - minimum);
      uint offset = Range32 (range);
      return (int) offset + minimum;
    }

    public override string ToString ()
    {
      return string.Format ("[Pcg state: {0}; sequence: {1}]", this.state, this.inc);
    }

}  // end class Pcg
}
