/*
 * Reads one shop item row: id, price, music id, stone id, then four coupon counts, one per
 * difficulty, of which only the first positive count is kept.
 */
using UnityEngine;

namespace PriveRen.Festival
{
    public class ShopData
    {
        public ShopData(int[] data)
        {
            id = data[0];   // 상품 id
            price = data[1];    // 가격
            musicid = data[2];  // 음원 id
            stoneid = data[3];  // 스톤 id

            // The checks below pick the easiest difficulty with a positive count; counts 0, 2, 5,
            // 0 give two NORMAL coupons.
            int easy = data[4];
            int normal = data[5];
            int hard = data[6];
            int extreme = data[7];

            // 쿠폰
            if (easy > 0)
            {
                coupon = MusicMode.EASY;
                couponCount = easy;
            }
            else if (normal > 0)
            {
                coupon = MusicMode.NORMAL;
                couponCount = normal;
            }
            else if (hard > 0)
            {
                coupon = MusicMode.HARD;
                couponCount = hard;
            }
            else if (extreme > 0)
            {
                coupon = MusicMode.EXTREME;
                couponCount = extreme;
            }
            else
            {
                // If no count is positive, the item keeps EASY with zero coupons, so isCoupon is
                // false.
                coupon = MusicMode.EASY;
                couponCount = 0;
            }
        }

        public int id { get; private set; }
        public int price { get; private set; }
        public int musicid { get; private set; }
        public int stoneid { get; private set; }


        /// <summary>
        /// True only when one of the four difficulty columns was positive.
        /// </summary>
        public bool isCoupon { get { return couponCount > 0; } }

        /// <summary>
        /// 상품으로 주어지는 쿠폰 타입
        /// </summary>
        public MusicMode coupon { get; private set; }

        /// <summary>
        /// 상품 쿠폰 갯수
        /// </summary>
        public int couponCount { get; private set; }
    }
}
