using Microsoft.Xna.Framework;
using System;

namespace Geometry
{
    /// <summary>
    /// Wrapper class for argument validation.
    /// </summary>
    public static class Guard
    {
        #region Methods

        /// <summary>
        /// Hook for raising exceptions.
        /// You can easily modify code here to perform whatever action needed when evaluating.
        /// For example, you may simply want to Debug.Assert().
        /// </summary>
        /// <param name="exception"></param>
        public static void Throw(Exception exception)
        {
            // Every check below fails through this one method, so changing it changes the failure
            // behaviour of all of them.
            throw exception;
        }

        #endregion

        #region Null

        /// <summary>
        /// Complains when the specified value is not null.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <param name="parameterName">The name of the tested parameter.</param>
        public static void ThrowIfNotNull(object value, string parameterName)
        {
            // This passes only when value is null. EntityLinks.Link uses it to require that an
            // entity has no layer yet.
            if (value != null)
                Throw(new ArgumentNullException(parameterName));
        }

        /// <summary>
        /// Complains when the specified value is not null.
        /// </summary>
        /// <param name="value">The value to test.</param>
        public static void ThrowIfNotNull(object value)
        {
            // The exception carries no parameter name.
            if (value != null)
                Throw(new ArgumentNullException());
        }

        /// <summary>
        /// Complains when the specified value is null.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <param name="parameterName">The name of the tested parameter.</param>
        public static void ThrowIfNull(object value, string parameterName)
        {
            if (value == null)
                Throw(new ArgumentNullException(parameterName));
        }

        /// <summary>
        /// Complains when the specified value is null.
        /// </summary>
        /// <param name="value">The value to test.</param>
        public static void ThrowIfNull(object value)
        {
            if (value == null)
                Throw(new ArgumentNullException());
        }

        /// <summary>
        /// Complains when the specified value is not of type T.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <param name="parameterName">The name of the tested parameter.</param>
        public static void ThrowIfNotOfType<T>(object value, string parameterName) where T : class
        {
            // 'as' yields null both for a null value and for the wrong type, so null fails too.
            // Subclasses of T pass.
            if (value as T == null)
                Throw(new ArgumentNullException(parameterName));
        }

        /// <summary>
        /// Complains when the specified value is not of type T.
        /// </summary>
        /// <param name="value">The value to test.</param>
        public static void ThrowIfNotOfType<T>(object value) where T : class
        {
            if (value as T == null)
                Throw(new ArgumentNullException());
        }

        #endregion

        #region Conditions

        /// <summary>
        /// Complains when the specified condition is false.
        /// </summary>
        /// <param name="condition">The condition to test.</param>
        /// <param name="message">The message that describes the error.</param>
        public static void Require(bool condition, string message)
        {
            // Require fails on false and Forbid fails on true. Otherwise the two are the same.
            if (!condition)
                Throw(new ArgumentException(message));
        }

        /// <summary>
        /// Complains when the specified condition is false.
        /// </summary>
        /// <param name="condition">The condition to test.</param>
        public static void Require(bool condition)
        {
            // Used by EntityLinks.Unlink to require that the entity belongs to that layer.
            if (!condition)
                Throw(new ArgumentException());
        }

        /// <summary>
        /// Complains when the specified condition is true.
        /// </summary>
        /// <param name="condition">The condition to test.</param>
        /// <param name="message">The message that describes the error.</param>
        public static void Forbid(bool condition, string message)
        {
            if (condition)
                Throw(new ArgumentException(message));
        }

        /// <summary>
        /// Complains when the specified condition is true.
        /// </summary>
        /// <param name="condition">The condition to test.</param>
        public static void Forbid(bool condition)
        {
            if (condition)
                Throw(new ArgumentException());
        }

        #endregion

        #region Finite

        /// <summary>
        /// Complains when the specified value is NaN, NegativeInfinity, or PositiveInfinity.
        /// </summary>
        /// <param name="value">The value to test.</param>
        public static void RequireFinite(double value)
        {
            // Large finite values such as double.MaxValue pass.
            if (double.IsNaN(value) || double.IsNegativeInfinity(value) || double.IsPositiveInfinity(value))
                Throw(new ArgumentException());
        }

        /// <summary>
        /// Complains when the specified value is NaN, NegativeInfinity, or PositiveInfinity.
        /// </summary>
        /// <param name="value">The value to test.</param>
        public static void RequireFinite(float value)
        {
            if (float.IsNaN(value) || float.IsNegativeInfinity(value) || float.IsPositiveInfinity(value))
                Throw(new ArgumentException());
        }

        /// <summary>
        /// Complains when a component of the specified value is not finite.
        /// </summary>
        /// <param name="value">The value to test.</param>
        public static void RequireFinite(Point value)
        {
            // Point components are ints, which are always finite after the cast, so this overload
            // never throws.
            RequireFinite((float)value.X);
            RequireFinite((float)value.Y);
        }

        /// <summary>
        /// Complains when a component of the specified value is not finite.
        /// </summary>
        /// <param name="value">The value to test.</param>
        public static void RequireFinite(Vector2 value)
        {
            RequireFinite(value.X);
            RequireFinite(value.Y);
        }

        /// <summary>
        /// Complains when a component of the specified value is not finite.
        /// </summary>
        /// <param name="value">The value to test.</param>
        public static void RequireFinite(Vector3 value)
        {
            RequireFinite(value.X);
            RequireFinite(value.Y);
            RequireFinite(value.Z);
        }

        /// <summary>
        /// Complains when a component of the specified value is not finite.
        /// </summary>
        /// <param name="value">The value to test.</param>
        public static void RequireFinite(Quaternion value)
        {
            // The first non-finite component throws, and the exception does not say which one it
            // was.
            RequireFinite(value.W);
            RequireFinite(value.X);
            RequireFinite(value.Y);
            RequireFinite(value.Z);
        }

        /// <summary>
        /// Complains when an element of the specified matrix is not finite.
        /// </summary>
        /// <param name="value">The value to test.</param>
        public static void RequireFinite(Matrix value)
        {
            // All sixteen elements are checked, row by row.
            RequireFinite(value.M11);
            RequireFinite(value.M12);
            RequireFinite(value.M13);
            RequireFinite(value.M14);
            RequireFinite(value.M21);
            RequireFinite(value.M22);
            RequireFinite(value.M23);
            RequireFinite(value.M24);
            RequireFinite(value.M31);
            RequireFinite(value.M32);
            RequireFinite(value.M33);
            RequireFinite(value.M34);
            RequireFinite(value.M41);
            RequireFinite(value.M42);
            RequireFinite(value.M43);
            RequireFinite(value.M44);
        }

        #endregion

        #region Comparison

        /// <summary>
        /// Evaluates the LessThanOrEqual comparison of the specified values.
        /// </summary>
        public static void RequireLessThanOrEqual(float value1, float value2)
        {
            // A NaN in either argument makes every comparison false, so all four of these checks
            // reject NaN.
            Require(value1 <= value2, "LessThanOrEqual failed.");
        }

        /// <summary>
        /// Evaluates the LessThan comparison of the specified values.
        /// </summary>
        public static void RequireLessThan(float value1, float value2)
        {
            Require(value1 < value2, "LessThan failed.");
        }

        /// <summary>
        /// Evaluates the GreaterThanOrEqual comparison of the specified values.
        /// </summary>
        public static void RequireGreaterThanOrEqual(float value1, float value2)
        {
            Require(value1 >= value2, "GreaterThanOrEqual failed.");
        }

        /// <summary>
        /// Evaluates the GreaterThan comparison of the specified values.
        /// </summary>
        public static void RequireGreaterThan(float value1, float value2)
        {
            Require(value1 > value2, "GreaterThan failed.");
        }

        #endregion

        #region Non-Negative

        /// <summary>
        /// Determines whether the specified value is negative.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <remarks>This method returns void, but instead throws an exception if expectations are not met.</remarks>
        /// <exception cref="System.ArgumentException">If the evaulation failed.</exception>
        public static void RequireNonNegative(double value)
        {
            // NaN and negative zero both pass, because neither compares less than 0.
            Forbid(value < 0, "NonNegative failed.");
        }

        /// <summary>
        /// Determines whether the specified value is negative.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <remarks>This method returns void, but instead throws an exception if expectations are not met.</remarks>
        /// <exception cref="System.ArgumentException">If the evaulation failed.</exception>
        public static void RequireNonNegative(float value)
        {
            Forbid(value < 0, "NonNegative failed.");
        }

        /// <summary>
        /// Determines whether the specified value is negative.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <remarks>This method returns void, but instead throws an exception if expectations are not met.</remarks>
        /// <exception cref="System.ArgumentException">If the evaulation failed.</exception>
        public static void RequireNonNegative(Vector2 value)
        {
            // Each axis is checked on its own. The first negative component throws.
            RequireNonNegative(value.X);
            RequireNonNegative(value.Y);
        }

        #endregion

        #region Interval

        #region Open Interval

        /// <summary>
        /// Determines whether the specified value is strictly between the specified endpoints.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <param name="from">The lower bound of the interval.</param>
        /// <param name="to">The upper bound of the interval.</param>
        /// <remarks>This method returns void, but instead throws an exception if expectations are not met.</remarks>
        /// <exception cref="System.ArgumentException">If the evaulation failed.</exception>
        public static void RequireInsideOpenInterval(double value, double from, double to)
        {
            // The endpoints themselves fail. For example, a value of 1 with from 0 and to 1 fails.
            // Any value fails when from >= to.
            Require(from < value && value < to, "InsideOpenInterval failed.");
        }

        #endregion

        #region Closed Interval

        /// <summary>
        /// Determines whether the specified value is between the specified inclusive endpoints.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <param name="from">The lower bound of the interval.</param>
        /// <param name="to">The upper bound of the interval.</param>
        /// <remarks>This method returns void, but instead throws an exception if expectations are not met.</remarks>
        /// <exception cref="System.ArgumentException">If the evaulation failed.</exception>
        public static void RequireInsideClosedInterval(double value, double from, double to)
        {
            // The endpoints pass, so value, from and to all equal 2 passes. NaN anywhere fails.
            Require(from <= value && value <= to, "InsideClosedInterval failed.");
        }

        #endregion


        #endregion
    }
}
