/*
 * Carries a signing outcome: who signed, whether it was signed, and whether processing may go on.
 * The named constants make constructor calls readable, and the defaults are unsigned but
 * continuable.
 */
namespace DAL
{
    public class SignResult
    {
        public const bool SIGNED = true;
        public const bool UNSIGNED = false;

        public const bool CAN_CONTINUE = true;
        public const bool NO_CONTINUE = false;

        public SignResult(Benutzer signator, bool signed = UNSIGNED, bool canContinue = CAN_CONTINUE)
        {
            this.Signator = signator;
            this.Signed = signed;
            this.CanContinue = canContinue;
        }

        public Benutzer Signator { get; set; }

        public bool Signed { get; set; }

        public bool CanContinue { get; set; }
    }
}
