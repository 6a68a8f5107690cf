/*
 * jQuery textualizer (own plugin): shows a list of texts one after the other in the selected
 * elements, fading from one text to the next.
 *   $(el).textualizer(['first', 'second'], { duration: 2000, fade: 400, loop: true });
 *   $(el).textualizer('stop');
 */
(function ($) {
    $.fn.textualizer = function (texts, options) {
        return this.each(function () {
            var $el = $(this);
            var timer = $el.data('textualizer');
            if (timer) {
                clearTimeout(timer);
                $el.removeData('textualizer');
            }
            if (texts === 'stop' || !$.isArray(texts) || texts.length === 0)
                return;

            var opts = $.extend({ duration: 2000, fade: 400, loop: true }, options);
            var index = 0;

            function show() {
                $el.stop(true, true).fadeOut(opts.fade, function () {
                    $el.html(texts[index]).fadeIn(opts.fade);
                    index++;
                    if (index < texts.length || opts.loop) {
                        index = index % texts.length;
                        $el.data('textualizer', setTimeout(show, opts.duration + 2 * opts.fade));
                    }
                });
            }

            $el.html(texts[0]);
            index = 1 % texts.length;
            if (texts.length > 1)
                $el.data('textualizer', setTimeout(show, opts.duration));
        });
    };
})(jQuery);
