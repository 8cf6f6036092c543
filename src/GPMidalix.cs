/*
 * Holds achievement identifier strings as compile-time constants so that callers refer to them by
 * name: one welcome achievement and seven rank achievements, with ranks 6 and 7 declared out of
 * order.
 */
using UnityEngine;

public static class GPMidalix
{
    public const string achievement_rank_1 = "ACHIEVEMENT_RANK_1_ID";
    public const string achievement_rank_2 = "ACHIEVEMENT_RANK_2_ID";
    public const string achievement_rank_3 = "ACHIEVEMENT_RANK_3_ID";
    public const string achievement_rank_4 = "ACHIEVEMENT_RANK_4_ID";
    public const string achievement_rank_5 = "ACHIEVEMENT_RANK_5_ID";
    public const string achievement_welcome = "ACHIEVEMENT_WELCOME_ID";
    public const string achievement_rank_7 = "ACHIEVEMENT_RANK_7_ID";
    public const string achievement_rank_6 = "ACHIEVEMENT_RANK_6_ID";
}
