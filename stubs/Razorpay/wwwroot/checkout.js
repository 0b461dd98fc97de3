// Stand-in for Razorpay's checkout (a billing service that can't be reached here). It takes no payment:
// open() answers unpaid and never calls the success handler.
window.Razorpay = function (options) {
    this.open = function () {
        console.log("[razorpay stand-in] no billing service here: " + options.description + " was not paid");
    };
};
