/*
 * Tracks a count the player enters, held as text that starts as "1" and is changed by digits,
 * backspace and up/down steps, then closed by Enter, Commit or Cancel. Begin must come first: it
 * opens the prompt, sets the ceiling and resets the key repeat. A Policy decides whether steps
 * wrap or clamp at the ends, whether typing is clamped, and whether a step makes the next digit
 * start over. The result lands in TakenCount, which is 0 after a cancel.
 */
using System;

namespace UWDataImport.UWData
{
    public sealed class UWCountInput
    {
        public string Text { get; private set; } = string.Empty;

        public static readonly Policy ClassicPrompt = new Policy
        {
            WrapsAtEnds = true,
            ClampsWhileTyping = false,
            StepStartsNewNumber = false,
            ZeroCancels = true,
        };

        public static readonly Policy ModernSplitBox = new Policy
        {
            WrapsAtEnds = false,
            ClampsWhileTyping = true,
            StepStartsNewNumber = true,
            ZeroCancels = true,
        };

        private readonly Policy mOPolicy;

        private readonly UWRepeat mOPadRepeat = new UWRepeat(FirstRepeatSeconds, RepeatSeconds, UWRepeat.RuleEnum.FromNow);

        public UWCountInput(Policy pOPolicy)
        {
            // A null policy falls back to the classic prompt's rules.
            mOPolicy = pOPolicy ?? ClassicPrompt;
        }

        public const float FirstRepeatSeconds = 0.35f;
        public const float RepeatSeconds = 0.07f;

        public const float FastAfterSeconds = 2f;

        public const int FastStep = 10;

        public bool IsOpen { get; private set; }

        public int Maximum { get; set; }

        public const string Preset = "1";

        public bool IsFirstKey { get; private set; }

        public int Value
        {
            // Empty or unparsable text, including digits past int's range, reads as 0.
            get { return int.TryParse(Text, out int liValue) ? liValue : 0; }
        }

        public bool HasTypedNumber
        {
            get { return int.TryParse(Text, out _); }
        }

        public int TakenCount { get; private set; }

        public void Begin(int piMaximum)
        {
            IsOpen = true;
            Maximum = piMaximum;
            Text = Preset;
            IsFirstKey = true;
            TakenCount = 0;
            mOPadRepeat.Reset();
        }

        public void FirstKeyPressed()
        {
            if (!IsFirstKey)
            {
                return;
            }

            Text = string.Empty;
            IsFirstKey = false;
        }

        public void TypeDigit(int piDigit)
        {
            // The preset "1" is replaced by the first digit, so typing 7 gives "7", not "17".
            if (IsFirstKey)
            {
                Text = string.Empty;
            }

            IsFirstKey = false;
            Text += piDigit.ToString();

            // With Maximum 20, typing 2 then 5 gives 25, which is clamped back to "20".
            if (mOPolicy.ClampsWhileTyping && Value > Maximum)
            {
                Text = Maximum.ToString();
            }
        }

        public void Backspace()
        {
            if (Text.Length == 0)
            {
                return;
            }

            Text = Text.Substring(0, Text.Length - 1);
            IsFirstKey = false;
        }

        public void Step(int piStep)
        {
            if (mOPolicy.WrapsAtEnds)
            {
                int liEarlier = Value;
                // Unparsable text counts as 1 before the step is added.
                int liCurrent = HasTypedNumber ? liEarlier : 1;
                liCurrent = liCurrent + piStep;

                // Past an end, a step larger than 1 first lands on that end and only the next one
                // wraps: with Maximum 5, stepping +10 from 3 gives 5, then 1; a single step from 5
                // gives 1.
                if (liCurrent > Maximum)
                {
                    liCurrent = Math.Abs(piStep) > 1 && liEarlier < Maximum ? Maximum : 1;
                }
                else if (liCurrent < 1)
                {
                    liCurrent = Math.Abs(piStep) > 1 && liEarlier > 1 ? 1 : Maximum;
                }

                Text = liCurrent.ToString();
            }
            else
            {
                // The result stays within 1..Maximum, and is 1 even when Maximum is below 1.
                Text = Math.Max(1, Math.Min(Maximum, Value + piStep)).ToString();
            }

            IsFirstKey = mOPolicy.StepStartsNewNumber;
        }

        public bool HoldDirection(int piDirection, float pfNow)
        {
            if (!mOPadRepeat.Hold(piDirection, pfNow))
            {
                return false;
            }

            // Once the direction has been held longer than FastAfterSeconds since the press, each
            // repeat steps by FastStep instead of 1.
            Step(piDirection * (pfNow - mOPadRepeat.PressedAt > FastAfterSeconds ? FastStep : 1));
            return true;
        }

        public int Commit(int piCount)
        {
            // Clamped to 1..Maximum, so committing 7 with Maximum 3 takes 3.
            TakenCount = Math.Max(1, Math.Min(Maximum, piCount));
            IsOpen = false;
            mOPadRepeat.Reset();
            return TakenCount;
        }

        public void Cancel()
        {
            TakenCount = 0;
            IsOpen = false;
            mOPadRepeat.Reset();
        }

        public bool Enter()
        {
            // Empty or overflowing text cancels, and so does 0 when the policy treats zero as a
            // cancel; TakenCount is then 0.
            if (!HasTypedNumber || (mOPolicy.ZeroCancels && Value <= 0))
            {
                Cancel();
                return false;
            }

            Commit(Value);
            return true;
        }

        public sealed class Policy
        {
            public bool WrapsAtEnds;
            public bool ClampsWhileTyping;
            public bool StepStartsNewNumber;
            public bool ZeroCancels;
        }
    }
}
