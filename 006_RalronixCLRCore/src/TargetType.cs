namespace Ralronix.CLR.Core
{
    /// <summary>
    /// Kind of target measured. The value travels on the wire as a 4-byte int; -1 is used by
    /// the transactions to mean "not set", so no member has that value. The parts use several
    /// names for one kind of target; those names are aliases of one value.
    /// </summary>
    public enum TargetType
    {
        UNKNOWN = 0,

        ToolingBall = 1,
        TBall = ToolingBall,
        TR_FBB_SPHERE = ToolingBall,
        TGT_TOOLING_BALL_SHINY = ToolingBall,

        Trihedral = 2,
        TrihedralWand = Trihedral,
        TrihedralCCR = Trihedral,
        TR_GEN_TRIHEDRAL = Trihedral,
        TGT_TRIHEDRAL_110 = Trihedral,

        Mirror = 3,
        ReferenceArm = 4,
        Stare = 5,
        SVIntersection = 6,
        RetroReflector = 7,
        Surface = 8,
        SurfaceEx = 9,

        Spiral = 10,
        Scanlines = Spiral,

        UserPatternMetrology = 11,
        PatternMetrology = UserPatternMetrology,

        Edge = 12,
        EdgeSearch = 13,
        Hole = 14,
        PVI = 15,
        Tape = 16,
        CalibrationFixture = 17,
        CalibrationBarFixture = 18,
        SingleProbe = 19,
        SingleProbeNoStop = 20,
        SingleProbeDirect = 21,
        TargetPointRadii = 22,
        targetStandardSphericalMount = 23,
    }
}
