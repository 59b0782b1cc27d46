/*
 * Holds a flat set of named double coefficients plus a Loaded flag, and moves them between several
 * forms: another TMapper, a CfgCompensation object, a string-keyed dictionary, a text file of
 * "label: value" lines, and an XML element. Each coefficient keeps one stem name in every form,
 * spelled by a different rule: d-prefixed in XML, lowercase in the dictionary, mixed case in the
 * text file, and with upper-cased suffix letters on CfgCompensation. No method computes anything
 * from the coefficients; each method is a field-by-field copy in one direction. Adding a
 * coefficient therefore means touching Reset, CopyFrom, both CfgCompensation methods, the
 * dictionary fill, the text writer and both XML methods. Doubles are written with the round-trip
 * "R" format and the invariant culture, so the text parses back to the same value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Globalization;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// A plain mutable holder: every coefficient is a public field, so callers can read or change
    /// any value directly between a load and a save without going through a method.
    /// </summary>
    public class TMapper
    {
        /// <summary>
        /// Only Reset, which sets it to false, and CopyFrom, which copies the source's value,
        /// assign this flag. FromCfgCompensation, FillFromRawDataDictionary and XmlDeserialize
        /// leave it as it was. XmlSerialize, ToCfgCompensation and WriteEmbParamFile do not record
        /// it. A caller that wants it to mean that coefficients are present has to set it after
        /// loading.
        /// </summary>
        public bool Loaded;

        /// <summary>
        /// Each coefficient keeps one stem across every form. For example, dA1_a1 is the XML
        /// attribute "dA1_a1", the CfgCompensation property A1_A1, the dictionary key "a1_a1" and
        /// the text label "a1_a1". Keeping these spellings in step is what lets values survive a
        /// trip through any pair of methods.
        /// </summary>
        public double dA1;
        public double dA1_a1;
        public double dA1_b1;
        public double dA1_a2;
        public double dA1_b2;
        public double dA1_a3;
        public double dA1_b3;
        public double dA1_a4;
        public double dA1_b4;
        public double dA1_a5;
        public double dA1_b5;
        public double dA1_a6;
        public double dA1_b6;
        /// <summary>
        /// The dA2 family has only the _a3/_b3 and _a5/_b5 pairs, while dA1 and dA3 run from
        /// _a1/_b1 to _a6/_b6. Every method below follows this shorter set for dA2.
        /// </summary>
        public double dA2;
        public double dA2_a3;
        public double dA2_b3;
        public double dA2_a5;
        public double dA2_b5;
        public double dA3;
        public double dA3_a1;
        public double dA3_b1;
        public double dA3_a2;
        public double dA3_b2;
        public double dA3_a3;
        public double dA3_b3;
        public double dA3_a4;
        public double dA3_b4;
        public double dA3_a5;
        public double dA3_b5;
        public double dA3_a6;
        public double dA3_b6;
        public double dAx;
        public double dAy;
        public double dD1;
        public double dD2;
        public double dD2_a1;
        public double dD2_b1;
        public double dX0;
        public double dY0;
        /// <summary>
        /// The dAz_ fields come in C/S pairs for the multiples 1 through 6, with no digit on the
        /// first pair. The dEl_ fields have pairs only for 2, 4 and 6, plus dEl_ElS here and
        /// dEl_ElC declared further down.
        /// </summary>
        public double dAz_AzC;
        public double dAz_AzS;
        public double dAz_2AzC;
        public double dAz_2AzS;
        public double dAz_3AzC;
        public double dAz_3AzS;
        public double dAz_4AzC;
        public double dAz_4AzS;
        public double dAz_5AzC;
        public double dAz_5AzS;
        public double dAz_6AzC;
        public double dAz_6AzS;
        public double dEl_2AzC;
        public double dEl_2AzS;
        public double dEl_4AzC;
        public double dEl_4AzS;
        public double dEl_6AzC;
        public double dEl_6AzS;
        public double dEl_ElS;
        /// <summary>
        /// The _plus group has B, A and D, and the _minus group has B, A, C and D. There is no
        /// dC_plus, and no method references one.
        /// </summary>
        public double dB_plus;
        public double dA_plus;
        public double dD_plus;
        public double dB_minus;
        public double dA_minus;
        public double dC_minus;
        public double dD_minus;
        public double dTc;
        /// <summary>
        /// The fields from dAy_s to dA1_s are declared after dTc. XmlSerialize and XmlDeserialize
        /// handle attributes in declaration order, so these come last in the XML element.
        /// FillFromRawDataDictionary and WriteEmbParamFile instead place each _s value next to its
        /// base field.
        /// </summary>
        public double dAy_s;
        public double dAx_s;
        public double dD2_s;
        public double dAz_AzC_s;
        public double dAz_AzS_s;
        public double dEl_ElC_s;
        public double dEl_ElS_s;
        /// <summary>
        /// dEl_ElC is the only field in this tail without an _s suffix. Its partner dEl_ElS is
        /// declared with the other dEl_ fields above.
        /// </summary>
        public double dEl_ElC;
        public double dA3_b2_s;
        public double dA3_a2_s;
        public double dEl_2AzC_s;
        public double dEl_2AzS_s;
        public double dA3_s;
        public double dA2_s;
        public double dA1_b2_s;
        public double dA1_a2_s;
        /// <summary>
        /// dA1_s is the last field declared. XmlSerialize writes it as the final attribute and
        /// XmlDeserialize reads it last.
        /// </summary>
        public double dA1_s;

        /// <summary>
        /// XmlSerialize writes this as the Version attribute through the Version property.
        /// XmlDeserialize requires that attribute to parse as an int.
        /// </summary>
        private const int c_nVerNum = 1;


        /// <summary>
        /// Leaves every double at 0.0 and Loaded at false, the CLR defaults for fields, which is
        /// the same state Reset produces. Nothing is loaded here.
        /// </summary>
        public TMapper() { }

        /// <summary>
        /// Copy constructor: builds an independent instance with the same values as from, including
        /// Loaded. Every field is a double or bool, so later changes to either instance do not
        /// affect the other.
        /// </summary>
        public TMapper(TMapper from)
        {
            // Delegates to CopyFrom so the list of copied fields lives in one place. A null
            // argument fails there with NullReferenceException on the first field access.
            CopyFrom(from);
        }

        /// <summary>
        /// Returns the instance to the default-constructed state so it can be reused before another
        /// set of coefficients is loaded. Any field added to the class must also be added here, or
        /// it keeps its previous value across a reset.
        /// </summary>
        public void Reset()
        {
	        // Loaded is cleared along with the zeros, so the flag does not report data that has
	        // just been wiped.
	        Loaded	=	false;
	        dA1	=	0.0;
	        dA1_a1	=	0.0;
	        dA1_b1	=	0.0;
	        dA1_a2	=	0.0;
	        dA1_b2	=	0.0;
	        dA1_a3	=	0.0;
	        dA1_b3	=	0.0;
	        dA1_a4	=	0.0;
	        dA1_b4	=	0.0;
	        dA1_a5	=	0.0;
	        dA1_b5	=	0.0;
	        dA1_a6	=	0.0;
	        dA1_b6	=	0.0;
	        dA2	=	0.0;
	        dA2_a3	=	0.0;
	        dA2_b3	=	0.0;
	        dA2_a5	=	0.0;
	        dA2_b5	=	0.0;
	        dA3	=	0.0;
	        dA3_a1	=	0.0;
	        dA3_b1	=	0.0;
	        dA3_a2	=	0.0;
	        dA3_b2	=	0.0;
	        dA3_a3	=	0.0;
	        dA3_b3	=	0.0;
	        dA3_a4	=	0.0;
	        dA3_b4	=	0.0;
	        dA3_a5	=	0.0;
	        dA3_b5	=	0.0;
	        dA3_a6	=	0.0;
	        dA3_b6	=	0.0;
	        dAx	=	0.0;
	        dAy	=	0.0;
	        dD1	=	0.0;
	        dD2	=	0.0;
	        dD2_a1	=	0.0;
	        dD2_b1	=	0.0;
	        dX0	=	0.0;
	        dY0	=	0.0;
	        dAz_AzC	=	0.0;
	        dAz_AzS	=	0.0;
	        dAz_2AzC	=	0.0;
	        dAz_2AzS	=	0.0;
	        dAz_3AzC	=	0.0;
	        dAz_3AzS	=	0.0;
	        dAz_4AzC	=	0.0;
	        dAz_4AzS	=	0.0;
	        dAz_5AzC	=	0.0;
	        dAz_5AzS	=	0.0;
	        dAz_6AzC	=	0.0;
	        dAz_6AzS	=	0.0;
	        dEl_2AzC	=	0.0;
	        dEl_2AzS	=	0.0;
	        dEl_4AzC	=	0.0;
	        dEl_4AzS	=	0.0;
	        dEl_6AzC	=	0.0;
	        dEl_6AzS	=	0.0;
	        dEl_ElS	=	0.0;
	        dB_plus	=	0.0;
	        dA_plus	=	0.0;
	        dD_plus	=	0.0;
	        dB_minus	=	0.0;
	        dA_minus	=	0.0;
	        dC_minus	=	0.0;
	        dD_minus	=	0.0;
	        dTc	=	0.0;
	        // The _s fields are zeroed in declaration order like the rest. Reset, CopyFrom and the
	        // CfgCompensation methods all list fields in that order, so comparing them side by
	        // side shows a missing line quickly.
	        dAy_s	=	0.0;
	        dAx_s	=	0.0;
	        dD2_s	=	0.0;
	        dAz_AzC_s	=	0.0;
	        dAz_AzS_s	=	0.0;
	        dEl_ElC_s	=	0.0;
	        dEl_ElS_s	=	0.0;
	        dEl_ElC	=	0.0;
	        dA3_b2_s	=	0.0;
	        dA3_a2_s	=	0.0;
	        dEl_2AzC_s	=	0.0;
	        dEl_2AzS_s	=	0.0;
	        dA3_s	=	0.0;
	        dA2_s	=	0.0;
	        dA1_b2_s	=	0.0;
	        dA1_a2_s	=	0.0;
	        dA1_s	=	0.0;

        }

        /// <summary>
        /// Overwrites every field of this instance, including Loaded, with the values of from.
        /// Passing this as the argument assigns each field to itself and changes nothing. Nothing
        /// is validated, so NaN or infinite coefficients are copied as they are.
        /// </summary>
        public void CopyFrom(TMapper from)
        {
            Loaded	=	from.Loaded;
            dA1	=	from.dA1;
            dA1_a1	=	from.dA1_a1;
            dA1_b1	=	from.dA1_b1;
            dA1_a2	=	from.dA1_a2;
            dA1_b2	=	from.dA1_b2;
            dA1_a3	=	from.dA1_a3;
            dA1_b3	=	from.dA1_b3;
            dA1_a4	=	from.dA1_a4;
            dA1_b4	=	from.dA1_b4;
            dA1_a5	=	from.dA1_a5;
            dA1_b5	=	from.dA1_b5;
            dA1_a6	=	from.dA1_a6;
            dA1_b6	=	from.dA1_b6;
            dA2	=	from.dA2;
            dA2_a3	=	from.dA2_a3;
            dA2_b3	=	from.dA2_b3;
            dA2_a5	=	from.dA2_a5;
            dA2_b5	=	from.dA2_b5;
            dA3	=	from.dA3;
            dA3_a1	=	from.dA3_a1;
            dA3_b1	=	from.dA3_b1;
            dA3_a2	=	from.dA3_a2;
            dA3_b2	=	from.dA3_b2;
            dA3_a3	=	from.dA3_a3;
            dA3_b3	=	from.dA3_b3;
            dA3_a4	=	from.dA3_a4;
            dA3_b4	=	from.dA3_b4;
            dA3_a5	=	from.dA3_a5;
            dA3_b5	=	from.dA3_b5;
            dA3_a6	=	from.dA3_a6;
            dA3_b6	=	from.dA3_b6;
            dAx	=	from.dAx;
            dAy	=	from.dAy;
            dD1	=	from.dD1;
            dD2	=	from.dD2;
            dD2_a1	=	from.dD2_a1;
            dD2_b1	=	from.dD2_b1;
            dX0	=	from.dX0;
            dY0	=	from.dY0;
            dAz_AzC	=	from.dAz_AzC;
            dAz_AzS	=	from.dAz_AzS;
            dAz_2AzC	=	from.dAz_2AzC;
            dAz_2AzS	=	from.dAz_2AzS;
            dAz_3AzC	=	from.dAz_3AzC;
            dAz_3AzS	=	from.dAz_3AzS;
            dAz_4AzC	=	from.dAz_4AzC;
            dAz_4AzS	=	from.dAz_4AzS;
            dAz_5AzC	=	from.dAz_5AzC;
            dAz_5AzS	=	from.dAz_5AzS;
            dAz_6AzC	=	from.dAz_6AzC;
            dAz_6AzS	=	from.dAz_6AzS;
            dEl_2AzC	=	from.dEl_2AzC;
            dEl_2AzS	=	from.dEl_2AzS;
            dEl_4AzC	=	from.dEl_4AzC;
            dEl_4AzS	=	from.dEl_4AzS;
            dEl_6AzC	=	from.dEl_6AzC;
            dEl_6AzS	=	from.dEl_6AzS;
            dEl_ElS	=	from.dEl_ElS;
            dB_plus	=	from.dB_plus;
            dA_plus	=	from.dA_plus;
            dD_plus	=	from.dD_plus;
            dB_minus	=	from.dB_minus;
            dA_minus	=	from.dA_minus;
            dC_minus	=	from.dC_minus;
            dD_minus	=	from.dD_minus;
            dTc	=	from.dTc;
            dAy_s	=	from.dAy_s;
            dAx_s	=	from.dAx_s;
            dD2_s	=	from.dD2_s;
            dAz_AzC_s	=	from.dAz_AzC_s;
            dAz_AzS_s	=	from.dAz_AzS_s;
            dEl_ElC_s	=	from.dEl_ElC_s;
            dEl_ElS_s	=	from.dEl_ElS_s;
            dEl_ElC	=	from.dEl_ElC;
            dA3_b2_s	=	from.dA3_b2_s;
            dA3_a2_s	=	from.dA3_a2_s;
            dEl_2AzC_s	=	from.dEl_2AzC_s;
            dEl_2AzS_s	=	from.dEl_2AzS_s;
            dA3_s	=	from.dA3_s;
            dA2_s	=	from.dA2_s;
            dA1_b2_s	=	from.dA1_b2_s;
            dA1_a2_s	=	from.dA1_a2_s;
            dA1_s	=	from.dA1_s;
        }

        /// <summary>
        /// Loads all coefficients from a CfgCompensation object, one assignment per field, with the
        /// suffix letters upper-cased on the source side: cfg.A1_B1 feeds dA1_b1 and cfg.B_Plus
        /// feeds dB_plus. Loaded is left unchanged, and cfg must not be null. Values are taken as
        /// given, with no range checks.
        /// </summary>
        public void FromCfgCompensation(CfgCompensation cfg)
        {
            dA1 = cfg.A1;
	        dA1_a1	=	cfg.A1_A1;
	        dA1_b1	=	cfg.A1_B1;
	        dA1_a2	=	cfg.A1_A2;
	        dA1_b2	=	cfg.A1_B2;
	        dA1_a3	=	cfg.A1_A3;
	        dA1_b3	=	cfg.A1_B3;
	        dA1_a4	=	cfg.A1_A4;
	        dA1_b4	=	cfg.A1_B4;
	        dA1_a5	=	cfg.A1_A5;
	        dA1_b5	=	cfg.A1_B5;
	        dA1_a6	=	cfg.A1_A6;
	        dA1_b6	=	cfg.A1_B6;
	        dA2	= cfg.A2 ;
	        dA2_a3	=	cfg.A2_A3;
	        dA2_b3	=	cfg.A2_B3;
	        dA2_a5	=	cfg.A2_A5;
	        dA2_b5	=	cfg.A2_B5;
	        dA3	=	cfg.A3;
	        dA3_a1	=	cfg.A3_A1;
	        dA3_b1	=	cfg.A3_B1;
	        dA3_a2	=	cfg.A3_A2;
	        dA3_b2	=	cfg.A3_B2;
	        dA3_a3	=	cfg.A3_A3;
	        dA3_b3	=	cfg.A3_B3;
	        dA3_a4	=	cfg.A3_A4;
	        dA3_b4	=	cfg.A3_B4;
	        dA3_a5	=	cfg.A3_A5;
	        dA3_b5	=	cfg.A3_B5;
	        dA3_a6	=	cfg.A3_A6;
	        dA3_b6	=	cfg.A3_B6;
	        dAx	=	cfg.Ax;
	        dAy	=	cfg.Ay;
	        dD1	=	cfg.D1;
	        dD2	=	cfg.D2 ;
	        dD2_a1	=	cfg.D2_A1;
	        dD2_b1	=	cfg.D2_B1;
	        dX0	=	cfg.X0;
	        dY0	=	cfg.Y0;
	        dAz_AzC	=	cfg.Az_AzC;
	        dAz_AzS	=	cfg.Az_AzS;
	        dAz_2AzC	=	cfg.Az_2AzC;
	        dAz_2AzS	=	cfg.Az_2AzS;
	        dAz_3AzC	=	cfg.Az_3AzC;
	        dAz_3AzS	=	cfg.Az_3AzS;
	        dAz_4AzC	=	cfg.Az_4AzC;
	        dAz_4AzS	=	cfg.Az_4AzS;
	        dAz_5AzC	=	cfg.Az_5AzC;
	        dAz_5AzS	=	cfg.Az_5AzS;
	        dAz_6AzC	=	cfg.Az_6AzC;
	        dAz_6AzS	=	cfg.Az_6AzS;
	        dEl_2AzC	=	cfg.El_2AzC;
	        dEl_2AzS	=	cfg.El_2AzS;
	        dEl_4AzC	=	cfg.El_4AzC;
	        dEl_4AzS	=	cfg.El_4AzS;
	        dEl_6AzC	=	cfg.El_6AzC;
	        dEl_6AzS	=	cfg.El_6AzS;
	        dEl_ElS	=	cfg.El_ElS;
	        // The _plus and _minus coefficients come from properties spelled with a capital P or
	        // M; for example, cfg.D_Minus feeds dD_minus.
	        dB_plus	=	cfg.B_Plus;
	        dA_plus	=	cfg.A_Plus;
	        dD_plus	=	cfg.D_Plus;
	        dB_minus	=	cfg.B_Minus;
	        dA_minus	=	cfg.A_Minus;
	        dC_minus	=	cfg.C_Minus;
	        dD_minus	=	cfg.D_Minus;
	        dTc	=	cfg.Tc;
	        // From here on the source properties keep a lowercase s on the _s suffix (cfg.Ay_s,
	        // cfg.A3_B2_s). It is the only suffix letter not upper-cased in this mapping.
	        dAy_s	=	cfg.Ay_s;
	        dAx_s	=	cfg.Ax_s;
	        dD2_s	=	cfg.D2_s;
	        dAz_AzC_s	=	cfg.Az_AzC_s;
	        dAz_AzS_s	=	cfg.Az_AzS_s;
	        dEl_ElC_s	=	cfg.El_ElC_s;
	        dEl_ElS_s	=	cfg.El_ElS_s;
	        dEl_ElC	=	cfg.El_ElC;
	        dA3_b2_s	=	cfg.A3_B2_s;
	        dA3_a2_s	=	cfg.A3_A2_s;
	        dEl_2AzC_s	=	cfg.El_2AzC_s;
	        dEl_2AzS_s	=	cfg.El_2AzS_s;
	        dA3_s	=	cfg.A3_s;
	        dA2_s	=	cfg.A2_s;
	        dA1_b2_s	=	cfg.A1_B2_s;
	        dA1_a2_s	=	cfg.A1_A2_s;
	        dA1_s	=	cfg.A1_s;

        }

        /// <summary>
        /// Writes every coefficient into a CfgCompensation object that the caller supplies rather
        /// than creating a new one. It uses the same field-to-property pairing as
        /// FromCfgCompensation, in the same order. Loaded has no counterpart here and is not
        /// written.
        /// </summary>
        public void ToCfgCompensation(CfgCompensation cfg)
        {
            cfg.A1 = dA1;
            cfg.A1_A1 = dA1_a1;
            cfg.A1_B1 = dA1_b1;
            cfg.A1_A2 = dA1_a2;
            cfg.A1_B2 = dA1_b2;
            cfg.A1_A3 = dA1_a3;
            cfg.A1_B3 = dA1_b3;
            cfg.A1_A4 = dA1_a4;
            cfg.A1_B4 = dA1_b4;
            cfg.A1_A5 = dA1_a5;
            cfg.A1_B5 = dA1_b5;
            cfg.A1_A6 = dA1_a6;
            cfg.A1_B6 = dA1_b6;
            cfg.A2 = dA2;
            cfg.A2_A3 = dA2_a3;
            cfg.A2_B3 = dA2_b3;
            cfg.A2_A5 = dA2_a5;
            cfg.A2_B5 = dA2_b5;
            cfg.A3 = dA3;
            cfg.A3_A1 = dA3_a1;
            cfg.A3_B1 = dA3_b1;
            cfg.A3_A2 = dA3_a2;
            cfg.A3_B2 = dA3_b2;
            cfg.A3_A3 = dA3_a3;
            cfg.A3_B3 = dA3_b3;
            cfg.A3_A4 = dA3_a4;
            cfg.A3_B4 = dA3_b4;
            cfg.A3_A5 = dA3_a5;
            cfg.A3_B5 = dA3_b5;
            cfg.A3_A6 = dA3_a6;
            cfg.A3_B6 = dA3_b6;
            cfg.Ax = dAx;
            cfg.Ay = dAy;
            cfg.D1 = dD1;
            cfg.D2 = dD2;
            cfg.D2_A1 = dD2_a1;
            cfg.D2_B1 = dD2_b1;
            cfg.X0 = dX0;
            cfg.Y0 = dY0;
            cfg.Az_AzC = dAz_AzC;
            cfg.Az_AzS = dAz_AzS;
            cfg.Az_2AzC = dAz_2AzC;
            cfg.Az_2AzS = dAz_2AzS;
            cfg.Az_3AzC = dAz_3AzC;
            cfg.Az_3AzS = dAz_3AzS;
            cfg.Az_4AzC = dAz_4AzC;
            cfg.Az_4AzS = dAz_4AzS;
            cfg.Az_5AzC = dAz_5AzC;
            cfg.Az_5AzS = dAz_5AzS;
            cfg.Az_6AzC = dAz_6AzC;
            cfg.Az_6AzS = dAz_6AzS;
            cfg.El_2AzC = dEl_2AzC;
            cfg.El_2AzS = dEl_2AzS;
            cfg.El_4AzC = dEl_4AzC;
            cfg.El_4AzS = dEl_4AzS;
            cfg.El_6AzC = dEl_6AzC;
            cfg.El_6AzS = dEl_6AzS;
            cfg.El_ElS = dEl_ElS;
            cfg.B_Plus = dB_plus;
            cfg.A_Plus = dA_plus;
            cfg.D_Plus = dD_plus;
            cfg.B_Minus = dB_minus;
            cfg.A_Minus = dA_minus;
            cfg.C_Minus = dC_minus;
            cfg.D_Minus = dD_minus;
            cfg.Tc = dTc;
            cfg.Ay_s = dAy_s;
            cfg.Ax_s = dAx_s;
            cfg.D2_s = dD2_s;
            cfg.Az_AzC_s = dAz_AzC_s;
            cfg.Az_AzS_s = dAz_AzS_s;
            cfg.El_ElC_s = dEl_ElC_s;
            cfg.El_ElS_s = dEl_ElS_s;
            cfg.El_ElC = dEl_ElC;
            cfg.A3_B2_s = dA3_b2_s;
            cfg.A3_A2_s = dA3_a2_s;
            cfg.El_2AzC_s = dEl_2AzC_s;
            cfg.El_2AzS_s = dEl_2AzS_s;
            cfg.A3_s = dA3_s;
            cfg.A2_s = dA2_s;
            cfg.A1_B2_s = dA1_b2_s;
            cfg.A1_A2_s = dA1_a2_s;
            cfg.A1_s = dA1_s;
        }


        /// <summary>
        /// Loads every coefficient from a name-to-value map, looking each one up by its lowercase
        /// stem without the d prefix. Every field is assigned, so an absent key sets its field to
        /// 0.0 instead of keeping the old value. For example, a dictionary holding only {"a1": 2.5}
        /// leaves dA1 = 2.5 and the other 82 coefficients at 0.0. Loaded is not touched. Matching
        /// uses the dictionary's own comparer, so with the default ordinal comparer a key stored as
        /// "A1" is not found.
        /// </summary>
        public void FillFromRawDataDictionary(Dictionary<string, double> dict)
        {
            // Each literal passes through ToLower before the lookup, so the casing of the literal
            // in the source does not matter.
            dA1 = SafeDictLookup(dict, "a1".ToLower());
            // Here each _s companion is read right after its base coefficient, unlike the field
            // declarations, where the _s fields sit after dTc. Each lookup is independent, so the
            // order has no effect on the result.
            dA1_s = SafeDictLookup(dict, "a1_s".ToLower());
            dA1_a1 = SafeDictLookup(dict, "a1_a1".ToLower());
            dA1_b1 = SafeDictLookup(dict, "a1_b1".ToLower());
            dA1_a2 = SafeDictLookup(dict, "a1_a2".ToLower());
            dA1_b2 = SafeDictLookup(dict, "a1_b2".ToLower());
            dA1_a2_s = SafeDictLookup(dict, "a1_a2_s".ToLower());
            dA1_b2_s = SafeDictLookup(dict, "a1_b2_s".ToLower());
            dA1_a3 = SafeDictLookup(dict, "a1_a3".ToLower());
            dA1_b3 = SafeDictLookup(dict, "a1_b3".ToLower());
            dA1_a4 = SafeDictLookup(dict, "a1_a4".ToLower());
            dA1_b4 = SafeDictLookup(dict, "a1_b4".ToLower());
            dA1_a5 = SafeDictLookup(dict, "a1_a5".ToLower());
            dA1_b5 = SafeDictLookup(dict, "a1_b5".ToLower());
            dA1_a6 = SafeDictLookup(dict, "a1_a6".ToLower());
            dA1_b6 = SafeDictLookup(dict, "a1_b6".ToLower());
            dA2_a3 = SafeDictLookup(dict, "a2_a3".ToLower());
            dA2_b3 = SafeDictLookup(dict, "a2_b3".ToLower());
            dA2_a5 = SafeDictLookup(dict, "a2_a5".ToLower());
            dA2_b5 = SafeDictLookup(dict, "a2_b5".ToLower());
            dA2 = SafeDictLookup(dict, "a2".ToLower());
            dA2_s = SafeDictLookup(dict, "a2_s".ToLower());
            dA3 = SafeDictLookup(dict, "a3".ToLower());
            dA3_s = SafeDictLookup(dict, "a3_s".ToLower());
            dA3_a1 = SafeDictLookup(dict, "a3_a1".ToLower());
            dA3_b1 = SafeDictLookup(dict, "a3_b1".ToLower());
            dA3_a2 = SafeDictLookup(dict, "a3_a2".ToLower());
            dA3_b2 = SafeDictLookup(dict, "a3_b2".ToLower());
            dA3_a2_s = SafeDictLookup(dict, "a3_a2_s".ToLower());
            dA3_b2_s = SafeDictLookup(dict, "a3_b2_s".ToLower());
            // These literals start with a capital letter, as do the D2_, Az_, El_ and Tc ones
            // below. After ToLower they match the lowercase keys, so "A3_a3" is looked up as
            // "a3_a3" and "Az_AzC" as "az_azc".
            dA3_a3 = SafeDictLookup(dict, "A3_a3".ToLower());
            dA3_b3 = SafeDictLookup(dict, "A3_b3".ToLower());
            dA3_a4 = SafeDictLookup(dict, "A3_a4".ToLower());
            dA3_b4 = SafeDictLookup(dict, "A3_b4".ToLower());
            dA3_a5 = SafeDictLookup(dict, "A3_a5".ToLower());
            dA3_b5 = SafeDictLookup(dict, "A3_b5".ToLower());
            dA3_a6 = SafeDictLookup(dict, "A3_a6".ToLower());
            dA3_b6 = SafeDictLookup(dict, "A3_b6".ToLower());
            dAx = SafeDictLookup(dict, "ax".ToLower());
            dAy = SafeDictLookup(dict, "ay".ToLower());
            dAx_s = SafeDictLookup(dict, "ax_s".ToLower());
            dAy_s = SafeDictLookup(dict, "ay_s".ToLower());
            dD1 = SafeDictLookup(dict, "d1".ToLower());
            dD2 = SafeDictLookup(dict, "d2".ToLower());
            dD2_s = SafeDictLookup(dict, "d2_s".ToLower());
            dD2_a1 = SafeDictLookup(dict, "D2_a1".ToLower());
            dD2_b1 = SafeDictLookup(dict, "D2_b1".ToLower());
            dX0 = SafeDictLookup(dict, "x0".ToLower());
            dY0 = SafeDictLookup(dict, "y0".ToLower());
            dAz_AzC = SafeDictLookup(dict, "Az_AzC".ToLower());
            dAz_AzS = SafeDictLookup(dict, "Az_AzS".ToLower());
            dAz_AzC_s = SafeDictLookup(dict, "Az_AzC_s".ToLower());
            dAz_AzS_s = SafeDictLookup(dict, "Az_AzS_s".ToLower());
            dAz_2AzC = SafeDictLookup(dict, "Az_2AzC".ToLower());
            dAz_2AzS = SafeDictLookup(dict, "Az_2AzS".ToLower());
            dAz_3AzC = SafeDictLookup(dict, "Az_3AzC".ToLower());
            dAz_3AzS = SafeDictLookup(dict, "Az_3AzS".ToLower());
            dAz_4AzC = SafeDictLookup(dict, "Az_4AzC".ToLower());
            dAz_4AzS = SafeDictLookup(dict, "Az_4AzS".ToLower());
            dAz_5AzC = SafeDictLookup(dict, "Az_5AzC".ToLower());
            dAz_5AzS = SafeDictLookup(dict, "Az_5AzS".ToLower());
            dAz_6AzC = SafeDictLookup(dict, "Az_6AzC".ToLower());
            dAz_6AzS = SafeDictLookup(dict, "Az_6AzS".ToLower());
            dEl_2AzC = SafeDictLookup(dict, "El_2AzC".ToLower());
            dEl_2AzS = SafeDictLookup(dict, "El_2AzS".ToLower());
            dEl_2AzC_s = SafeDictLookup(dict, "El_2AzC_s".ToLower());
            dEl_2AzS_s = SafeDictLookup(dict, "El_2AzS_s".ToLower());
            dEl_4AzC = SafeDictLookup(dict, "El_4AzC".ToLower());
            dEl_4AzS = SafeDictLookup(dict, "El_4AzS".ToLower());
            dEl_6AzC = SafeDictLookup(dict, "El_6AzC".ToLower());
            dEl_6AzS = SafeDictLookup(dict, "El_6AzS".ToLower());
            dEl_ElS = SafeDictLookup(dict, "El_ElS".ToLower());
            dEl_ElC = SafeDictLookup(dict, "El_ElC".ToLower());
            dEl_ElS_s = SafeDictLookup(dict, "El_ElS_s".ToLower());
            dEl_ElC_s = SafeDictLookup(dict, "El_ElC_s".ToLower());
            dB_plus = SafeDictLookup(dict, "b_plus".ToLower());
            dA_plus = SafeDictLookup(dict, "a_plus".ToLower());
            dD_plus = SafeDictLookup(dict, "d_plus".ToLower());
            dB_minus = SafeDictLookup(dict, "b_minus".ToLower());
            dA_minus = SafeDictLookup(dict, "a_minus".ToLower());
            dC_minus = SafeDictLookup(dict, "c_minus".ToLower());
            dD_minus = SafeDictLookup(dict, "d_minus".ToLower());
            // dTc is the final lookup, looked up as "tc". After this line, each double in the
            // class has either been overwritten from the dictionary or set to 0.0.
            dTc = SafeDictLookup(dict, "Tc".ToLower());

        }

        /// <summary>
        /// Writes every coefficient to strFileName, one line per value: a leading space, the label,
        /// a colon, a space and the value. For example, dA1 = 0.5 gives " a1: 0.5". Once
        /// lowercased, each label is one of FillFromRawDataDictionary's keys. Some labels keep
        /// capitals, such as "Az_AzC" and "Tc", so text fed to that method needs its labels
        /// lowercased first. Loaded is not written.
        /// </summary>
        public void WriteEmbParamFile(string strFileName)
        {
            try
            {
                // new StreamWriter(path) creates the file or truncates an existing one and writes
                // UTF-8. A bad path or a missing directory throws here, before anything is
                // written.
                StreamWriter sw = new StreamWriter(strFileName);

                String strPrint = "";

                // ToString("R", InvariantCulture) always uses a decimal point, whatever the
                // machine's culture, and prints enough digits to parse back to the same double.
                // For example, 1.0/3.0 prints as 0.3333333333333333 and 1e-20 as 1E-20.
                strPrint = string.Format(" a1: {0}", dA1.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                
                // Each _s value is written directly after its base coefficient, unlike the XML
                // element, where the _s attributes come last.
                strPrint = string.Format(" a1_s: {0}", dA1_s.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);

                strPrint = string.Format(" a1_a1: {0}", dA1_a1.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a1_b1: {0}", dA1_b1.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a1_a2: {0}", dA1_a2.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a1_b2: {0}", dA1_b2.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a1_a2_s: {0}", dA1_a2_s.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a1_b2_s: {0}", dA1_b2_s.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a1_a3: {0}", dA1_a3.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a1_b3: {0}", dA1_b3.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a1_a4: {0}", dA1_a4.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a1_b4: {0}", dA1_b4.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a1_a5: {0}", dA1_a5.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a1_b5: {0}", dA1_b5.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a1_a6: {0}", dA1_a6.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a1_b6: {0}", dA1_b6.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a2: {0}", dA2.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);

                strPrint = string.Format(" a2_s: {0}", dA2_s.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint); 

                strPrint = string.Format(" a2_a3: {0}", dA2_a3.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a2_b3: {0}", dA2_b3.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a2_a5: {0}", dA2_a5.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a2_b5: {0}", dA2_b5.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a3: {0}", dA3.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);

                strPrint = string.Format(" a3_s: {0}", dA3_s.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);

                strPrint = string.Format(" a3_a1: {0}", dA3_a1.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a3_b1: {0}", dA3_b1.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a3_a2: {0}", dA3_a2.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a3_b2: {0}", dA3_b2.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a3_a2_s: {0}", dA3_a2_s.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a3_b2_s: {0}", dA3_b2_s.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a3_a3: {0}", dA3_a3.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a3_b3: {0}", dA3_b3.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a3_a4: {0}", dA3_a4.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a3_b4: {0}", dA3_b4.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a3_a5: {0}", dA3_a5.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a3_b5: {0}", dA3_b5.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a3_a6: {0}", dA3_a6.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a3_b6: {0}", dA3_b6.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" ax: {0}", dAx.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" ay: {0}", dAy.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" ax_s: {0}", dAx_s.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" ay_s: {0}", dAy_s.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" d1: {0}", dD1.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);

                strPrint = string.Format(" d2: {0}", dD2.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                
                strPrint = string.Format(" d2_s: {0}", dD2_s.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);  

                strPrint = string.Format(" d2_a1: {0}", dD2_a1.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" d2_b1: {0}", dD2_b1.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" x0: {0}", dX0.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" y0: {0}", dY0.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                // From here the Az_ and El_ labels and Tc keep capital letters, while the a, d, x
                // and y labels above are all lowercase.
                strPrint = string.Format(" Az_AzC: {0}", dAz_AzC.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" Az_AzS: {0}", dAz_AzS.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);

                // Az_AzC_s and Az_AzS_s sit between the first Az pair and the 2Az pair, the same
                // place FillFromRawDataDictionary reads them.
                strPrint = string.Format(" Az_AzC_s: {0}", dAz_AzC_s.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" Az_AzS_s: {0}", dAz_AzS_s.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);

                strPrint = string.Format(" Az_2AzC: {0}", dAz_2AzC.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" Az_2AzS: {0}", dAz_2AzS.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" Az_3AzC: {0}", dAz_3AzC.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" Az_3AzS: {0}", dAz_3AzS.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" Az_4AzC: {0}", dAz_4AzC.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" Az_4AzS: {0}", dAz_4AzS.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" Az_5AzC: {0}", dAz_5AzC.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" Az_5AzS: {0}", dAz_5AzS.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" Az_6AzC: {0}", dAz_6AzC.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" Az_6AzS: {0}", dAz_6AzS.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" El_2AzC: {0}", dEl_2AzC.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" El_2AzS: {0}", dEl_2AzS.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" El_2AzC_s: {0}", dEl_2AzC_s.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" El_2AzS_s: {0}", dEl_2AzS_s.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" El_4AzC: {0}", dEl_4AzC.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" El_4AzS: {0}", dEl_4AzS.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" El_6AzC: {0}", dEl_6AzC.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" El_6AzS: {0}", dEl_6AzS.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                // El_ElS and El_ElC are followed by their _s values. Here El_ElC sits beside
                // El_ElS rather than in the tail position it has among the field declarations.
                strPrint = string.Format(" El_ElS: {0}", dEl_ElS.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" El_ElC: {0}", dEl_ElC.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" El_ElS_s: {0}", dEl_ElS_s.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" El_ElC_s: {0}", dEl_ElC_s.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                // The _plus and _minus groups are written alphabetically (a, b, d and then a, b,
                // c, d). This differs from the b-first order of the fields and of
                // FillFromRawDataDictionary; each value is identified by its label, not its
                // position.
                strPrint = string.Format(" a_plus: {0}", dA_plus.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" b_plus: {0}", dB_plus.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" d_plus: {0}", dD_plus.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" a_minus: {0}", dA_minus.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" b_minus: {0}", dB_minus.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" c_minus: {0}", dC_minus.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                strPrint = string.Format(" d_minus: {0}", dD_minus.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);
                // Tc is the last line, so the file holds one line for each of the 83 coefficients.
                strPrint = string.Format(" Tc: {0}", dTc.ToString("R", CultureInfo.InvariantCulture));
                sw.WriteLine(strPrint);

                 // Close flushes the buffered text and releases the file. Until it runs, the file
                 // on disk may be incomplete.
                 sw.Close();
            }
            catch (Exception e)
            {
                // throw with no operand rethrows the caught exception unchanged, keeping its
                // original stack trace. Callers see the StreamWriter or I/O exception itself.
                throw;
            }
        }

        /// <summary>
        /// Writes a ClrTMapper element with Version and one attribute per coefficient, named
        /// exactly as the field, and closes it. Loaded is not written.
        /// </summary>
        public void XmlSerialize(XmlWriter xw)
        {
            // The element name must match the name XmlDeserialize checks first; it rejects any
            // other element.
            xw.WriteStartElement("ClrTMapper");
            // The int is formatted without an explicit culture. For the constant value this gives
            // plain digits, which XmlDeserialize parses with the invariant culture.
            xw.WriteAttributeString("Version", Version.ToString());
            // Every value uses the "R" format with the invariant culture, the form XmlDeserialize
            // parses back. A serialize/deserialize round trip therefore gives each coefficient the
            // same double value.
            xw.WriteAttributeString("dA1", dA1.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA1_a1", dA1_a1.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA1_b1", dA1_b1.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA1_a2", dA1_a2.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA1_b2", dA1_b2.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA1_a3", dA1_a3.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA1_b3", dA1_b3.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA1_a4", dA1_a4.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA1_b4", dA1_b4.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA1_a5", dA1_a5.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA1_b5", dA1_b5.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA1_a6", dA1_a6.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA1_b6", dA1_b6.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA2", dA2.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA2_a3", dA2_a3.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA2_b3", dA2_b3.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA2_a5", dA2_a5.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA2_b5", dA2_b5.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA3", dA3.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA3_a1", dA3_a1.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA3_b1", dA3_b1.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA3_a2", dA3_a2.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA3_b2", dA3_b2.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA3_a3", dA3_a3.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA3_b3", dA3_b3.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA3_a4", dA3_a4.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA3_b4", dA3_b4.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA3_a5", dA3_a5.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA3_b5", dA3_b5.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA3_a6", dA3_a6.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA3_b6", dA3_b6.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAx", dAx.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAy", dAy.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dD1", dD1.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dD2", dD2.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dD2_a1", dD2_a1.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dD2_b1", dD2_b1.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dX0", dX0.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dY0", dY0.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAz_AzC", dAz_AzC.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAz_AzS", dAz_AzS.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAz_2AzC", dAz_2AzC.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAz_2AzS", dAz_2AzS.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAz_3AzC", dAz_3AzC.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAz_3AzS", dAz_3AzS.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAz_4AzC", dAz_4AzC.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAz_4AzS", dAz_4AzS.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAz_5AzC", dAz_5AzC.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAz_5AzS", dAz_5AzS.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAz_6AzC", dAz_6AzC.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAz_6AzS", dAz_6AzS.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dEl_2AzC", dEl_2AzC.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dEl_2AzS", dEl_2AzS.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dEl_4AzC", dEl_4AzC.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dEl_4AzS", dEl_4AzS.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dEl_6AzC", dEl_6AzC.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dEl_6AzS", dEl_6AzS.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dEl_ElS", dEl_ElS.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dB_plus", dB_plus.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA_plus", dA_plus.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dD_plus", dD_plus.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dB_minus", dB_minus.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA_minus", dA_minus.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dC_minus", dC_minus.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dD_minus", dD_minus.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dTc", dTc.ToString("R", CultureInfo.InvariantCulture));
            // The _s fields and dEl_ElC follow dTc because attributes are written in field
            // declaration order. XmlDeserialize looks each attribute up by name, so it does not
            // depend on this order.
            xw.WriteAttributeString("dAy_s", dAy_s.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAx_s", dAx_s.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dD2_s", dD2_s.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAz_AzC_s", dAz_AzC_s.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dAz_AzS_s", dAz_AzS_s.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dEl_ElC_s", dEl_ElC_s.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dEl_ElS_s", dEl_ElS_s.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dEl_ElC", dEl_ElC.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA3_b2_s", dA3_b2_s.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA3_a2_s", dA3_a2_s.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dEl_2AzC_s", dEl_2AzC_s.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dEl_2AzS_s", dEl_2AzS_s.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA3_s", dA3_s.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA2_s", dA2_s.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA1_b2_s", dA1_b2_s.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA1_a2_s", dA1_a2_s.ToString("R", CultureInfo.InvariantCulture));
            xw.WriteAttributeString("dA1_s", dA1_s.ToString("R", CultureInfo.InvariantCulture));
            // No child nodes are written, so the writer closes the element as a self-closing tag.
            // This is what lets XmlDeserialize finish with a single Read.
            xw.WriteEndElement();
        }

        /// <summary>
        /// Reads back an element written by XmlSerialize. The reader must already be on the
        /// ClrTMapper start element, and every coefficient attribute must be present and parse as a
        /// double with the invariant culture. If double.Parse throws, the fields assigned before
        /// the failure keep their new values. Loaded is not changed.
        /// </summary>
        public void XmlDeserialize(XmlReader xr)
        {
            // Both node type and name are checked, so a text node, an end tag or a differently
            // named element is rejected before any field is touched.
            if ((xr.NodeType != XmlNodeType.Element) || (xr.Name != "ClrTMapper"))
            {
                // A plain Exception is thrown, not an XmlException, so callers that catch by type
                // must catch Exception to handle this case.
                throw new Exception("Invalid XML Encountered in ClrTMapper");
            }


            int nVer;
            // MoveToAttribute puts the reader on the named attribute so that Value returns its
            // text. Attributes are found by name, so their order in the element does not matter.
            xr.MoveToAttribute("Version");
            // int.Parse with the invariant culture throws FormatException if the Version text is
            // not an integer, which stops the load before any coefficient is assigned.
            nVer = int.Parse(xr.Value, CultureInfo.InvariantCulture);

            // Each pair of lines selects one attribute by its field name and parses it. These
            // names must stay identical to the ones XmlSerialize writes.
            xr.MoveToAttribute("dA1");
            dA1 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA1_a1");
            dA1_a1 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA1_b1");
            dA1_b1 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA1_a2");
            dA1_a2 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA1_b2");
            dA1_b2 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA1_a3");
            dA1_a3 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA1_b3");
            dA1_b3 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA1_a4");
            dA1_a4 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA1_b4");
            dA1_b4 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA1_a5");
            dA1_a5 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA1_b5");
            dA1_b5 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA1_a6");
            dA1_a6 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA1_b6");
            dA1_b6 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA2");
            dA2 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA2_a3");
            dA2_a3 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA2_b3");
            dA2_b3 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA2_a5");
            dA2_a5 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA2_b5");
            dA2_b5 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA3");
            dA3 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA3_a1");
            dA3_a1 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA3_b1");
            dA3_b1 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA3_a2");
            dA3_a2 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA3_b2");
            dA3_b2 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA3_a3");
            dA3_a3 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA3_b3");
            dA3_b3 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA3_a4");
            dA3_a4 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA3_b4");
            dA3_b4 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA3_a5");
            dA3_a5 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA3_b5");
            dA3_b5 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA3_a6");
            dA3_a6 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA3_b6");
            dA3_b6 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAx");
            dAx = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAy");
            dAy = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dD1");
            dD1 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dD2");
            dD2 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dD2_a1");
            dD2_a1 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dD2_b1");
            dD2_b1 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dX0");
            dX0 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dY0");
            dY0 = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAz_AzC");
            dAz_AzC = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAz_AzS");
            dAz_AzS = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAz_2AzC");
            dAz_2AzC = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAz_2AzS");
            dAz_2AzS = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAz_3AzC");
            dAz_3AzC = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAz_3AzS");
            dAz_3AzS = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAz_4AzC");
            dAz_4AzC = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAz_4AzS");
            dAz_4AzS = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAz_5AzC");
            dAz_5AzC = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAz_5AzS");
            dAz_5AzS = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAz_6AzC");
            dAz_6AzC = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAz_6AzS");
            dAz_6AzS = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dEl_2AzC");
            dEl_2AzC = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dEl_2AzS");
            dEl_2AzS = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dEl_4AzC");
            dEl_4AzC = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dEl_4AzS");
            dEl_4AzS = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dEl_6AzC");
            dEl_6AzC = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dEl_6AzS");
            dEl_6AzS = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dEl_ElS");
            dEl_ElS = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dB_plus");
            dB_plus = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA_plus");
            dA_plus = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dD_plus");
            dD_plus = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dB_minus");
            dB_minus = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA_minus");
            dA_minus = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dC_minus");
            dC_minus = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dD_minus");
            dD_minus = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dTc");
            dTc = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            // From here the attributes are read in the same tail order XmlSerialize writes them,
            // though each one is still found by name.
            xr.MoveToAttribute("dAy_s");
            dAy_s = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAx_s");
            dAx_s = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dD2_s");
            dD2_s = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAz_AzC_s");
            dAz_AzC_s = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dAz_AzS_s");
            dAz_AzS_s = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dEl_ElC_s");
            dEl_ElC_s = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dEl_ElS_s");
            dEl_ElS_s = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dEl_ElC");
            dEl_ElC = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA3_b2_s");
            dA3_b2_s = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA3_a2_s");
            dA3_a2_s = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dEl_2AzC_s");
            dEl_2AzC_s = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dEl_2AzS_s");
            dEl_2AzS_s = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA3_s");
            dA3_s = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA2_s");
            dA2_s = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA1_b2_s");
            dA1_b2_s = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            xr.MoveToAttribute("dA1_a2_s");
            dA1_a2_s = double.Parse(xr.Value, CultureInfo.InvariantCulture);
            // dA1_s is the last attribute read. The reader is left on it, not on the element.
            xr.MoveToAttribute("dA1_s");
            dA1_s = double.Parse(xr.Value, CultureInfo.InvariantCulture);

            // Read moves from the current attribute to the node after the element's start tag. For
            // the self-closing element XmlSerialize writes, that is the node after this whole
            // element, ready for the caller's next item.
            xr.Read();
        }

        /// <summary>
        /// Read-only, always returns c_nVerNum. XmlSerialize uses it for the Version attribute.
        /// </summary>
        public int Version
        {
            get
            {
                return c_nVerNum;
            }
        }

        /// <summary>
        /// Returns the value stored under strKey, or 0.0 when the key is absent, so
        /// FillFromRawDataDictionary never throws KeyNotFoundException for a missing coefficient.
        /// For example, with dict = {"a1": 2.5}, the key "a1" returns 2.5 and "a2" returns 0.0. A
        /// null dict throws NullReferenceException, and a null strKey throws ArgumentNullException
        /// from ContainsKey.
        /// </summary>
        private double SafeDictLookup(Dictionary<string, double> dict, string strKey)
        {
            // The test uses the dictionary's own key comparer, so a dictionary built with a
            // case-insensitive comparer would also match keys stored in mixed case.
            if (dict.ContainsKey(strKey))
            {
                return dict[strKey];
            }
            else
            {
                // This 0.0 cannot be told apart from a key that was present with the value 0.0;
                // callers see both as zero.
                return 0.0;
            }
        }


    }


} // end of namespace
